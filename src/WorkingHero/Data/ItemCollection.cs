/*
 * Loads the items resource at construction, calling Init first, wraps each entry as an Item, and
 * offers lookup by id.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

namespace WorkingHero.Data
{
    public class ItemCollection : Model
    {
        public List<Item> collection = new List<Item>();
        public ItemCollection()
            : base(@"Data/items.json")
        {
            Init();
            foreach (JSONNode node in jsonNode.Children)
            {
                collection.Add(new Item(node));
            }
        }

        /// <summary>
        /// A linear search that returns the first item with a matching id, or null.
        /// </summary>
        public Item GetItemById(string id)
        {
            return collection.FirstOrDefault(n => n.id == id);
        }
    }
}
