/*
 * Read-only view of one book entry. Scalar fields come through Model.Get, and Variable and
 * Operation lists are built from the entry's JSON arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

namespace WorkingHero.Data
{
    public class Book : Model
    {
        public Book(JSONNode json)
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

        /// <summary>
        /// The level count is the number of children under "levels", not a stored field.
        /// </summary>
        public int maxLevel
        {
            get
            {
                return this.jsonNode["levels"].Children.Count();
            }
        }


        public bool maxLevelHide
        {
            get
            {
                return Get<bool>("maxLevelHide");
            }
        }

        public bool notForSale
        {
            get
            {
                return Get<bool>("notForSale");
            }
        }

        public bool sameUpdateForAllLevels
        {
            get
            {
                return Get<bool>("sameUpdateForAllLevels");
            }
        }
        
        /// <summary>
        /// Each read builds a new list, so adding or removing entries in a returned list does not
        /// affect the next read. Read it once if you need a stable list.
        /// </summary>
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

        /// <summary>
        /// Rebuilt on every access, like variables.
        /// </summary>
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
