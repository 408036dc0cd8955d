/*
 * Applies one JSON-described change to a property of a battle participant. It reads the current
 * value through Player's string indexer, gets an adjustment from a Variable, combines the two by
 * the operation type, optionally clamps the result, and writes it back converted to the property's
 * original type. A health change that ends at or below zero calls the checkVictory callback the
 * caller supplied.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace WorkingHero.Data
{
    public class BattleOperation : Model
    {
        public BattleOperation(JSONNode json)
            : base(json)
        {

        }

        public string target
        {
            get
            {
                return Get<string>("target");
            }
        }

        public string type
        {
            get
            {
                return Get<string>("type");
            }
        }

        public string propertyKey
        {
            get
            {
                return Get<string>("propertyKey");
            }
        }

        public int variableIndex
        {
            get
            {
                return Get("variableIndex");
            }
        }

        public string limitType
        {
            get
            {
                return Get<string>("limitType");
            }
        }

        public string limitPropertyKey
        {
            get
            {
                return Get<string>("limitPropertyKey");
            }
        }

        public virtual void Execute(Player self, List<Variable> variables, Player opponent, Model model, Action checkVictory)
        {
            // Any target other than exactly "self", including a misspelled one, picks the
            // opponent.
            var targetPlayer = this.target == "self" ? self : opponent;
            var value = Convert.ToSingle(targetPlayer[this.propertyKey]);

            // The adjustment is the Variable at variableIndex in the caller's list, evaluated
            // against both players and the model. An index outside the list throws.
            var adjustment = variables[this.variableIndex].AsFloat(self, variables, model, opponent);

            Debug.Log("BattleOperation:\noriginal --- target: " + this.target + ", property: " + propertyKey + ", value: " + targetPlayer[this.propertyKey] + ", adjustment: " + adjustment);

            // An unrecognised type leaves value unchanged. Example: "multiply" with a value of 10
            // and an adjustment of 1.5 gives 15.
            switch (this.type)
            {
                case "set":
                    value = adjustment;
                    break;
                case "add":
                    value += adjustment;
                    break;
                case "minus":
                    value -= adjustment;
                    break;
                case "multiply":
                    value *= adjustment;
                    break;
            }

            // "upper" and "lower" clamp against another property of the same target. The Variable
            // forms read limitPropertyKey as an index into variables, the Constant forms parse it
            // as a number, and ">=0" floors at zero. Example: a value of 120 with "upper" and a
            // limit property holding 100 stores 100.
            if (!string.IsNullOrEmpty(limitType))
            {
                switch (this.limitType)
                {
                    case "upper":
                        value = Math.Min(Convert.ToSingle(targetPlayer[this.limitPropertyKey]), value);
                        break;
                    case "lower":
                        value = Math.Max(Convert.ToSingle(targetPlayer[this.limitPropertyKey]), value);
                        break;
                    case "upperVariable":
                        // limitPropertyKey must parse as a whole number in Int16 range here, or
                        // Convert throws.
                        value = Math.Min(variables[Convert.ToInt16(this.limitPropertyKey)].AsFloat(self, variables, model, opponent), value);
                        break;
                    case "lowerVariable":
                        value = Math.Max(variables[Convert.ToInt16(this.limitPropertyKey)].AsFloat(self, variables, model, opponent), value);
                        break;
                    case "upperConstant":
                        value = Math.Min(Convert.ToSingle(this.limitPropertyKey), value);
                        break;
                    case "lowerConstant":
                        value = Math.Max(Convert.ToSingle(this.limitPropertyKey), value);
                        break;
                    case ">=0":
                        value = Math.Max(0, value);
                        break;
                }
            }

            // Converting back to an int property rounds to the nearest, ties to even, so 7.9 is
            // stored as 8.
            targetPlayer[this.propertyKey] = Convert.ChangeType(value, targetPlayer[this.propertyKey].GetType());

            // The cast truncates, so health of 0.7 counts as 0 and triggers the victory check.
            if (this.propertyKey == "health" && (int)value <= 0)
            {
                checkVictory();
            }

            // Logs the value read back after conversion, which can differ from the float computed
            // above.
            Debug.Log("BattleOperation\nafter --- target: " + this.target + ", property: " + propertyKey + ", value: " + targetPlayer[this.propertyKey]);
        }
    }
}
