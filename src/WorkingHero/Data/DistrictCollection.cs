/*
 * Loads the districts resource at construction, calling Init first, and wraps each top-level entry
 * as a District.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace WorkingHero.Data
{
    public class DistrictCollection : Model
    {
        public List<District> collection = new List<District>();
        public DistrictCollection()
            : base("Data/districts.json")
        {
            Init();
            foreach (JSONNode node in jsonNode.Children)
            {
                collection.Add(new District(node));
            }
        }
    }
}
