/*
 * Evaluates one numeric term of a formula. AsFloat first picks a value by source: a constant, a
 * percent, a field of the acting or opposing player, a field of the model, another entry in the
 * variables list, a level-scaled growth value, or a foundation-rated core stat. It then may
 * combine that value with a nested variable by adding, subtracting or multiplying. AsInt rounds
 * the float.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJSON;
using WorkingHero.Controller;

namespace WorkingHero.Data
{
	public class Variable : Model
	{
		public Variable (JSONNode json) : base(json)
		{
		}

		public string source {
			get { return Get<string> ("source"); }
		}
		
		public string value {
			get { return Get<string> ("value"); }
		}
		
		public string modifier {
			get { return Get<string> ("modifier"); }
		}

		public Variable variable {
			get { return new Variable(GetJSON ("variable")); }
		}

		public int AsInt(Player self, List<Variable> variables, Model model, Player opponent = null) {
			// Math.Round uses banker's rounding, so 2.5 becomes 2 and 3.5 becomes 4.
			return (int) Math.Round(AsFloat(self, variables, model, opponent));
		}

		public float AsFloat(Player self, List<Variable> variables, Model model, Player opponent = null) {
			float result = 0;
			switch (source) {
				case "constant":
					result = Get<float> ("value");
					break;
				case "percent":
					result = Get<float> ("value") * 100;
					break;
				case "self":
					result = Convert.ToSingle (self[value].ToString ());
					break;
				case "opponent":
					if (opponent == null) {
						// With no opponent the method returns 0 at once and skips the modifier
						// step.
						return 0;
					}
					result = Convert.ToSingle (opponent[value].ToString ());
					break;
				case "model":
					result = model.Get<float> (value);
					break;
				case "variable":
					int variableIndex = Convert.ToInt16 (value);
					// value is an index into the shared variables list, and that entry is
					// evaluated with the same arguments, so entries can build on one another.
					result = variables [variableIndex].AsFloat (self, variables, model, opponent);
					break;
				case "growth" :
					var growthKey = Get<string> ("value");
					// The model's <key>Growth times the player's level above 1, plus <key>Base.
					// The player's level field is named by the model's playerLevelKey. Key x with
					// xBase 0.1, xGrowth 0.05 and player level 3 gives about 0.2.
					result = model.Get<float> (growthKey + "Growth") * Math.Max (0, self.Get<float> (model.Get<string> ("playerLevelKey")) - 1) + model.Get<float> (growthKey + "Base");
					break;
				case "coreExtra":
					var key = Get<string> ("value");
					result = Convert.ToInt16(self[key]) * GameController.foundations.GetFoundationRateByPropertyKey (key) + 100;
					break;
				default:
					break;
			}

			// The nested variable is rebuilt from the "variable" child on each access and
			// evaluated recursively, so modifiers can chain. An absent or unknown modifier returns
			// the source value alone, and an unknown source starts from 0.
			switch (modifier) {
				case "add" :
					result += variable.AsFloat (self, variables, model, opponent);
					break;
				case "minus" :
					result -= variable.AsFloat (self, variables, model, opponent);
					break;
				case "multiply" :
					result *= variable.AsFloat (self, variables, model, opponent);
					break;
				default:
					break;
			}
			
			return result;
		}
	}
}
