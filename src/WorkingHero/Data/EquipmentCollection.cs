/*
 * Loads the equipments resource at construction, calling Init first, and wraps each top-level
 * entry as Equipment.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace WorkingHero.Data
{
    public class EquipmentCollection : Model
    {
        public List<Equipment> collection = new List<Equipment>();
        public EquipmentCollection()
            : base("Data/equipments.json")
        {
            Init();
            foreach (JSONNode node in jsonNode.Children)
            {
                collection.Add(new Equipment(node));
            }
        }
    }
}
