/*
 * Wraps one style's JSON node. The constructor builds function, variable, condition, operation and
 * routine lists from the matching child arrays, and scalar fields are exposed as properties. The
 * level field feeds the parameterless experience and mana lookups, which share one formula: a base
 * raised by a growth percentage for each level above 1. GetFunctionText fills the description
 * template for a level the same way Spell does. StyleFunction reads a base and growth pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJSON;
using WorkingHero.Data;

namespace WorkingHero.Data
{
	public class Style : Model
	{
		public bool selected;
		public bool strike;
		public int patternOrientation;
		public int level = 1;

		public List<Variable> variables = new List<Variable>();
		public List<StyleFunction> functions = new List<StyleFunction>();
		public List<Condition> conditions = new List<Condition>();
		public List<BattleOperation> operations = new List<BattleOperation>();
		public List<BattleRoutine> routines = new List<BattleRoutine>();
		public List<int> pattern = new List<int> ();

		public Style (JSONNode json) : base(json)
		{
			foreach (JSONNode jsonFunction in jsonNode["functions"].Children) {
				functions.Add (new StyleFunction(jsonFunction));
			}

			foreach (JSONNode jsonVariable in jsonNode["variables"].Children) {
				variables.Add (new Variable(jsonVariable));
			}

			foreach (JSONNode jsonCondition in jsonNode["conditions"].Children) {
				conditions.Add (new Condition(jsonCondition));
			}

			foreach (JSONNode jsonOperation in jsonNode["operations"].Children) {
				operations.Add (new BattleOperation(jsonOperation));
			}

			foreach (JSONNode jsonRoutine in jsonNode["routines"].Children) {
				routines.Add (new BattleRoutine(jsonRoutine));
			}
		}

		public string id {
			get { return Get<string> ("id"); }
		}

		public string name {
			get { return Get<string> ("name"); }
		}

		public int maxLevel {
			get { return Get ("maxLevel"); }
		}

		public bool ignoreDodge {
			get { return Get<bool> ("ignoreDodge"); }
		}

		public int experienceBase {
			get { return Get ("experienceBase"); }
		}

		public float experienceGrowth {
			get { return Get<float> ("experienceGrowth"); }
		}

		public int manaBase {
			get { return Get ("manaBase"); }
		}

		public float manaGrowth {
			get { return Get<float> ("manaGrowth"); }
		}

		public int GetExperienceRequired() {
			return GetExperienceRequired (level);
		}

		public int GetExperienceRequired(int level) {
			// Level 1 returns experienceBase unchanged. A level below 1 subtracts growth, and
			// Math.Max keeps the result at 0 or above.
			return Math.Max (0, experienceBase + (int) (experienceBase * (experienceGrowth / 100) * (level - 1)));
		}

		public int GetManaRequired() {
			return GetManaRequired (level);
		}

		public int GetManaRequired(int level) {
			// Same shape as the experience formula. With manaBase 20 and manaGrowth 25 at level 5:
			// 20 + (int)(20 * 0.25 * 4) = 40.
			return Math.Max (0, manaBase + (int) (manaBase * (manaGrowth / 100) * (level - 1)));
		}

		public string GetFunctionText(int level) {
			string text = Get<string> ("function");
			// x, y and z are each filled only when their base is above 0, so a token whose base is
			// zero is left in the text as written.
			if (Get<float> ("xBase") > 0) {
				float x = Get<float> ("xGrowth") * Math.Max (0, level - 1) + Get<float> ("xBase");

				// Replacing "$x%" before "$x" keeps the plain token from consuming the percent
				// token's prefix and leaving a bare "%".
				text = text.Replace ("$x%", (Math.Round (x * 100, 2)).ToString() + "%");
				text = text.Replace ("$x", x.ToString ());
			}

			if (Get<float> ("yBase") > 0) {
				float y = Get<float> ("yGrowth") * Math.Max (0, level - 1) + Get<float> ("yBase");

				text = text.Replace ("$y%", (Math.Round (y * 100, 2)).ToString() + "%");
				text = text.Replace ("$y", y.ToString ());
			}

			if (Get<float> ("zBase") > 0) {
				float z = Get<float> ("zGrowth") * Math.Max (0, level - 1) + Get<float> ("zBase");

				text = text.Replace ("$z%", (Math.Round (z * 100, 2)).ToString() + "%");
				text = text.Replace ("$z", z.ToString ());
			}

			return text;
		}

		public int GetDamage(int level = 1) {

			return 1;
		}
	}


	public class StyleFunction : Model
	{
		public StyleFunction (JSONNode json) : base(json)
		{
		}

		public float base_rate {
			get { return Get<float> ("base"); }
		}

		public float growth {
			get { return Get<float> ("growth"); }
		}

	}
}
