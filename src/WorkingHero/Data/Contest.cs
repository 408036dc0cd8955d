/*
 * Holds one contest entry and parses its variables, its conditions and three operation arrays into
 * lists once, in the constructor. These lists are built a single time, unlike getter-built lists
 * elsewhere, so edits to them last for the object's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

namespace WorkingHero.Data
{
    public class Contest : Model
    {
        public Contest(JSONNode json)
            : base(json)
        {
            // base(json) has already stored the node, and the field initializers below have
            // already created the lists, so the loops can fill them here.
            foreach (JSONNode node in jsonNode["variables"].Children)
            {
                variables.Add(new Variable(node));
            }

            foreach (JSONNode node in jsonNode["conditions"].Children)
            {
                conditions.Add(new Condition(node));
            }

            foreach (JSONNode node in jsonNode["operations"].Children)
            {
                operations.Add(new Operation(node));
            }

            foreach (JSONNode node in jsonNode["levelOperations"].Children)
            {
                levelOperations.Add(new Operation(node));
            }

            foreach (JSONNode node in jsonNode["maxLevelOperations"].Children)
            {
                maxLevelOperations.Add(new Operation(node));
            }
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
                // The level count is the number of entries under "levels", not a stored field.
                return this.jsonNode["levels"].Children.Count();
            }
        }

        public int price
        {
            get
            {
                return Get("price");
            }
        }

        public List<Variable> variables = new List<Variable>();

        public List<Condition> conditions = new List<Condition>();

        public List<Operation> operations = new List<Operation>();

        public List<Operation> levelOperations = new List<Operation>();

        public List<Operation> maxLevelOperations = new List<Operation>();
    }
}
