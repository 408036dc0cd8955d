/*
 * Describes one incident: its pool and rate, its flags, its entry conditions with their Variables,
 * and its selectable options. Conditions, variables and options are rebuilt from the JSON on every
 * access. Validate checks the conditions against a player, using the incident's own variables and
 * a new Model wrapping the same JSON as context.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace WorkingHero.Data
{
    public class Incident : Model
    {
        public Incident(JSONNode json)
            : base(json)
        {
            this.jsonNode = json;
        }

        public string id
        {
            get
            {
                return Get<string>("id");
            }
        }

        public string pool
        {
            get
            {
                return Get<string>("pool");
            }
        }

        /// <summary>
        /// Read from the key spelled "neutraility", so the JSON must use that exact spelling.
        /// </summary>
        public int neutraility
        {
            get
            {
                return Get("neutraility");
            }
        }

        public int rate
        {
            get
            {
                return Get("rate");
            }
        }

        public bool isForExplore
        {
            get
            {
                return Get<bool>("isForExplore");
            }
        }

        public bool randomOptionSequence
        {
            get
            {
                return Get<bool>("randomOptionSequence");
            }
        }

        public List<Condition> conditions
        {
            get
            {
                var localConditions = new List<Condition>();

                foreach (JSONNode node in jsonNode["conditions"].Children)
                {
                    localConditions.Add(new Condition(node));
                }

                return localConditions;
            }
        }

        public List<Variable> variables
        {
            get
            {
                var result = new List<Variable>();

                foreach (JSONNode node in jsonNode["variables"].Children)
                {
                    result.Add(new Variable(node));
                }

                return result;
            }
        }

        public List<IncidentOption> options
        {
            get
            {
                var localOptions = new List<IncidentOption>();

                foreach (JSONNode node in jsonNode["options"].Children)
                {
                    localOptions.Add(new IncidentOption(node));
                }

                return localOptions;
            }
        }

        /// <summary>
        /// this.variables and the Model wrapper are rebuilt inside the loop, so each condition gets
        /// its own copies. The conditions must all hold, the loop stops at the first failure, an
        /// empty list passes, and no opponent is supplied.
        /// </summary>
        public bool Validate(Player player)
        {
            foreach (var condition in this.conditions)
            {
                if (!condition.Validate(player, this.variables, new Model(jsonNode)))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
