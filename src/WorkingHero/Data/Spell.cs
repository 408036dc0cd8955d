/*
 * Wraps one spell's JSON node. The constructor builds lists of variables, conditions, operations
 * and routines from the matching child arrays, and the properties read scalar fields through the
 * base Get calls. The level field drives the parameterless experience lookup. GetFunctionText
 * fills the spell's description template with values scaled to a given level. SpellFunction only
 * reads a base and growth pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJSON;
using WorkingHero.Data;

namespace WorkingHero.Data
{
	public class Spell : Model
	{
		public bool selected;
		/// <summary>
		/// Current level, starting at 1; the parameterless GetExperienceRequired reads it.
		/// </summary>
		public int level = 1;

		public List<Variable> variables = new List<Variable> ();
		public List<Condition> conditions = new List<Condition> ();
		public List<SpellFunction> functions = new List<SpellFunction> ();
		public List<BattleOperation> operations = new List<BattleOperation> ();
		public List<BattleRoutine> routines = new List<BattleRoutine> ();

		public Spell (JSONNode json) : base(json)
		{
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

		public int experienceBase {
			get { return Get ("experienceBase"); }
		}

		public float experienceGrowth {
			get { return Get<float> ("experienceGrowth"); }
		}

		public int GetExperienceRequired() {
			return GetExperienceRequired (level);
		}

		public int GetExperienceRequired(int level) {
			// experienceGrowth is a percent of experienceBase added for each level above 1, then
			// truncated and floored at 0. With base 100 and growth 50 at level 3: 100 + (int)(100
			// * 0.5 * 2) = 200. Level 1 returns the base unchanged.
			return Math.Max (0, experienceBase + (int) (experienceBase * (experienceGrowth / 100) * (level - 1)));
		}

		public string GetFunctionText(int level) {
			string text = Get<string> ("function");
			// A placeholder is filled only when its base is above 0; with a zero base its tokens
			// stay in the text. The value is base plus growth for each level above 1, so base 0.1
			// and growth 0.05 at level 3 give about 0.2. Levels of 1 or below give the base.
			if (Get<float> ("xBase") > 0) {
				float x = Get<float> ("xGrowth") * Math.Max (0, level - 1) + Get<float> ("xBase");

				// "$x%" is replaced before "$x" so the plain replacement cannot take the token's
				// prefix and leave a stray "%". The percent form shows x times 100 rounded to two
				// places, so 0.125 becomes "12.5%".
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
	}


	public class SpellFunction : Model
	{
		public SpellFunction (JSONNode json) : base(json)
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
