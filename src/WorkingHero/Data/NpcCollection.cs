/*
 * Holds NPCs as Player objects built from the npcs resource or from a given node. The path
 * constructor loads the data with Init before AddCollection walks it; the node constructor uses
 * the node as it is.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

namespace WorkingHero.Data
{
    public class NpcCollection : Model
    {
        public List<Player> collection = new List<Player>();
        public NpcCollection()
            : base("Data/npcs.json")
        {
            Init();
            AddCollection();
        }

        public NpcCollection(JSONNode node)
            : base(node)
        {
            AddCollection();
        }

        public void AddCollection()
        {
            foreach (JSONNode node in jsonNode.Children)
            {
                collection.Add(new Player(node));
            }
        }

        /// <summary>
        /// Returns the first Player whose id matches, or null when none does.
        /// </summary>
        public Player GetNpcById(string id)
        {
            return collection.FirstOrDefault(s => s.id == id);
        }
    }
}
