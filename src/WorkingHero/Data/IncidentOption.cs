/*
 * One selectable option of an incident: an NPC reference, an ad flag, a result type, and the
 * operation lists for its normal and defeat outcomes.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace WorkingHero.Data
{
    public class IncidentOption : Model
    {
        public IncidentOption(JSONNode json)
            : base(json)
        {
            this.jsonNode = json;
        }

        /// <summary>
        /// id comes from the "index" key, not from "id", and is returned as a string.
        /// </summary>
        public string id
        {
            get
            {
                return Get<string>("index");
            }
        }

        public string npc
        {
            get
            {
                return Get<string>("npc");
            }
        }

        public bool showAd
        {
            get
            {
                return Get<bool>("showAd");
            }
        }

        public int resultType
        {
            get
            {
                return Get("resultType");
            }
        }

        /// <summary>
        /// Rebuilt from the JSON on every read.
        /// </summary>
        public List<Operation> operations
        {
            get
            {
                var localOperations = new List<Operation>();

                foreach (JSONNode node in jsonNode["operations"].Children)
                {
                    localOperations.Add(new Operation(node));
                }

                return localOperations;
            }
        }

        /// <summary>
        /// Comes from a separate "defeatOperations" array and is also rebuilt on every read.
        /// </summary>
        public List<Operation> defeatOperations
        {
            get
            {
                var localOperations = new List<Operation>();

                foreach (JSONNode node in jsonNode["defeatOperations"].Children)
                {
                    localOperations.Add(new Operation(node));
                }

                return localOperations;
            }
        }
    }
}
