/*
 * Loads the contests resource at construction, calling Init first, and wraps each top-level entry
 * as a Contest.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace WorkingHero.Data
{
    public class ContestCollection : Model
    {
        public List<Contest> collection = new List<Contest>();
        public ContestCollection()
            : base("Data/contests.json")
        {
            Init();
            foreach (JSONNode node in jsonNode.Children)
            {
                collection.Add(new Contest(node));
            }
        }
    }
}
