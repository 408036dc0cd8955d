/*
 * Read-only view of one entertainment entry: id, name and description, plus Variable and Operation
 * lists that are rebuilt from its JSON arrays on every read.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace WorkingHero.Data
{
    public class Entertainment : Model
    {
        public Entertainment(JSONNode json)
            : base(json)
        {

        }

        /// <summary>
        /// Returns a new list of new Variable wrappers on every call. Callers that use it more than
        /// once can keep the result to avoid rebuilding it.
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

        public string id
        {
            get
            {
                return Get<string>("id");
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
    }
}
