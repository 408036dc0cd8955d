/*
 * Loads the entertainments resource at construction, calling Init first, wraps each entry, and
 * offers lookup by id.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

namespace WorkingHero.Data
{
    public class EntertainmentCollection : Model
    {
        public List<Entertainment> collection = new List<Entertainment>();
        public EntertainmentCollection()
            : base("Data/entertainments.json")
        {
            Init();
            foreach (JSONNode node in jsonNode.Children)
            {
                collection.Add(new Entertainment(node));
            }
        }

        /// <summary>
        /// A linear search that returns the first match when ids repeat and null when none match.
        /// </summary>
        public Entertainment GetEntertainmentById(string id)
        {
            return collection.FirstOrDefault(n => n.id == id);
        }
    }
}
