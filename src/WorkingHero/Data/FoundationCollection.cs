/*
 * Loads the foundations resource at construction, calling Init first, and looks up rates by the
 * property key each foundation maps to.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

namespace WorkingHero.Data
{
    public class FoundationCollection : Model
    {
        public List<Foundation> collection = new List<Foundation>();
        public FoundationCollection()
            : base("Data/foundations.json")
        {
            Init();
            foreach (JSONNode node in jsonNode.Children)
            {
                collection.Add(new Foundation(node));
            }
        }

        /// <summary>
        /// Takes the rate of the first foundation whose propertyKey matches, and falls back to 1
        /// when none does.
        /// </summary>
        public int GetFoundationRateByPropertyKey(string key)
        {
            var foundation = collection.FirstOrDefault(s => s.propertyKey == key);
            return foundation == null ? 1 : foundation.rate;
        }
    }
}
