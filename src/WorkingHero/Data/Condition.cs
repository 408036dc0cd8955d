/*
 * Compares two Variables from a JSON condition entry using an operator string. Each side is
 * evaluated against the player, the variable list, the model and an optional opponent.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace WorkingHero.Data
{
    public class Condition : Model
    {
        public Condition(JSONNode json)
            : base(json)
        {

        }

        public Variable leftVariable
        {
            get
            {
                return new Variable(GetJSON("leftVariable"));
            }
        }

        public string comparison
        {
            get
            {
                return Get<string>("comparison");
            }
        }

        public Variable rightVariable
        {
            get
            {
                return new Variable(GetJSON("rightVariable"));
            }
        }

        /// <summary>
        /// Both sides are compared as the ints that AsInt returns. An unknown or missing comparison
        /// returns false, so a typo in the data makes the condition fail rather than pass.
        /// </summary>
        public bool Validate(Player self, List<Variable> variables, Model model, Player opponent = null)
        {
            var left = leftVariable.AsInt(self, variables, model, opponent);
            var right = rightVariable.AsInt(self, variables, model, opponent);

            switch (comparison)
            {
                case ">":
                    return left > right;
                case ">=":
                    return left >= right;
                case "<":
                    return left < right;
                case "<=":
                    return left <= right;
                case "==":
                    return left == right;
                case "!=":
                    return left != right;
            }

            return false;
        }
    }
}
