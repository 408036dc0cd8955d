/*
 * Loads the endings resource at construction, calling Init first, and wraps each top-level entry
 * as an Ending.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace WorkingHero.Data
{
    public class EndingCollection : Model
    {
        public List<Ending> collection = new List<Ending>();
        public EndingCollection()
            : base("Data/endings.json")
        {
            Init();
            foreach (JSONNode node in jsonNode.Children)
            {
                collection.Add(new Ending(node));
            }
        }
    }
}
