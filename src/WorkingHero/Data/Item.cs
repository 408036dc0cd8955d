/*
 * An item entry pairs static JSON data (price, limits, package size, flags, and its Variable and
 * Operation lists) with two counters held only in memory. purchasedQty and usedQty are plain
 * properties not backed by the JSON, so they start at 0 for each new Item and Model.Set never
 * writes them. qty is derived from the two counters.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace WorkingHero.Data
{
    public class Item : Model
    {
        public Item(JSONNode json)
            : base(json)
        {

        }

        public List<Variable> variables
        {
            get
            {
                var result = new List<Variable>();

                foreach (JSONNode node in jsonNode["variables"].Children)
                {
                    result.Add(new Variable(node));
                }

                return result;
            }
        }

        public List<Operation> operations
        {
            get
            {
                var result = new List<Operation>();

                foreach (JSONNode node in jsonNode["operations"].Children)
                {
                    result.Add(new Operation(node));
                }

                return result;
            }
        }

        public string id
        {
            get
            {
                return Get<string>("id");
            }
        }

        public string name
        {
            get
            {
                return Get<string>("name");
            }
        }

        public string description
        {
            get
            {
                return Get<string>("description");
            }
        }

        public int price
        {
            get
            {
                return Get("price");
            }
        }

        public bool usable
        {
            get
            {
                return Get<bool>("usable");
            }
        }


        public int priority
        {
            get
            {
                return Get("priority");
            }
        }

        public int purchaseLimit
        {
            get
            {
                return Get("purchaseLimit");
            }
        }

        public int packageQty
        {
            get
            {
                return Get("packageQty");
            }
        }

        public string productIdentifier
        {
            get
            {
                return Get<string>("productIdentifier");
            }
        }

        public bool bypass
        {
            get
            {
                return Get<bool>("bypass");
            }
        }

        public bool goHome
        {
            get
            {
                return Get<bool>("goHome");
            }
        }

        /// <summary>
        /// The remaining count. Example: 5 purchased and 2 used gives 3. It goes negative when
        /// usedQty exceeds purchasedQty.
        /// </summary>
        public int qty
        {
            get { return this.purchasedQty - this.usedQty; }
        }

        /// <summary>
        /// Model's string indexer finds C# properties by reflection, so item["purchasedQty"] reads
        /// and writes this counter rather than the JSON.
        /// </summary>
        public int purchasedQty
        {
            get;
            set;
        }

        public int usedQty
        {
            get;
            set;
        }    

    }
}
