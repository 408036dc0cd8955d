/*
 * Read-only view of one equipment entry: id, a capacity flag, a level count and operations rebuilt
 * from the JSON on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

namespace WorkingHero.Data
{
    public class Equipment : Model
    {
        public Equipment(JSONNode json)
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

        public int maxLevel
        {
            get
            {
                // maxLevel counts the entries under "levels" rather than reading a stored number.
                return this.jsonNode["levels"].Children.Count();
            }
        }

        public bool ignoreCapacity
        {
            get
            {
                return Get<bool>("ignoreCapacity");
            }
        }

        public List<Operation> operations
        {
            get
            {
                var result = new List<Operation>();

                foreach (JSONNode node in jsonNode["operations"].Children)
                {
                    result.Add(new Operation(node));
                }

                return result;
            }
        }
    }
}
