using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using SimpleJSON;
using WorkingHero.Controller;
using WorkingHero.Data;

namespace WorkingHero.Tests
{
    /// <summary>
    /// Small builders for the rule tests: JSON written with single quotes, players and variables
    /// made from it, and a foundation rate table that does not come from the shipped data.
    /// </summary>
    internal static class Rules
    {
        public static JSONNode J(string json)
        {
            return JSON.Parse(json.Replace('\'', '"'));
        }

        public static Player P(string json)
        {
            return new Player(J(json));
        }

        public static List<Variable> Vars(params string[] json)
        {
            return json.Select(j => new Variable(J(j))).ToList();
        }

        /// <summary>
        /// Sets GameController.foundations to a table holding only the given rates ("key:rate");
        /// FoundationCollection's constructor would read Data/foundations.json.
        /// </summary>
        public static void Rates(params string[] rates)
        {
            var table = (FoundationCollection)RuntimeHelpers.GetUninitializedObject(typeof(FoundationCollection));
            table.collection = rates
                .Select(r => r.Split(':'))
                .Select(r => new Foundation(J("{'propertyKey':'" + r[0] + "','rate':'" + r[1] + "'}")))
                .ToList();
            GameController.foundations = table;
        }

        /// <summary>
        /// Forgets every engine object and points PlayerPrefs at a new empty file.
        /// </summary>
        public static void FreshEngine()
        {
            UnityEngine.Host.Reset();
            UnityEngine.PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "rules-" + Path.GetRandomFileName() + ".json");
        }
    }
}
