/*
 * Describes one ending with display fields and a list of conditions, and decides whether a player
 * qualifies for it.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace WorkingHero.Data
{
    public class Ending : Model
    {
        public Ending(JSONNode json)
            : base(json)
        {

        }

        public string id
        {
            get
            {
                return Get<string>("id");
            }
        }

        public int typeId
        {
            get
            {
                return Get<int>("typeId");
            }
        }

        public string spriteName
        {
            get
            {
                return Get<string>("spriteName");
            }
        }

        public string name
        {
            get
            {
                return Get<string>("name");
            }
        }

        public string description
        {
            get
            {
                return Get<string>("description");
            }
        }

        /// <summary>
        /// Rebuilt from the JSON on every access, so each Validate call builds a fresh list of
        /// Conditions.
        /// </summary>
        public List<Condition> conditions
        {
            get
            {
                var conditions = new List<Condition>();

                foreach (JSONNode node in jsonNode["conditions"].Children)
                {
                    conditions.Add(new Condition(node));
                }

                return conditions;
            }
        }

        /// <summary>
        /// Every condition must hold. The first failure returns false without checking the rest,
        /// and an ending with no conditions passes. No opponent is passed, so each condition gets
        /// Condition.Validate's null default.
        /// </summary>
        public bool Validate(Player player, List<Variable> variables, Model model)
        {
            foreach (var condition in this.conditions)
            {
                if (!condition.Validate(player, variables, model))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
