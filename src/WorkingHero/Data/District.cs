/*
 * Read-only accessors for one district entry: id, pool, name and description, an exposure
 * threshold, a map position and a sprite name. Each property reads the JSON through Model.Get on
 * every access, and nothing is cached.
 */
namespace WorkingHero.Data
{
    using SimpleJSON;

    public class District : Model
    {
        public District(JSONNode json)
            : base(json)
        {

        }

        public string id
        {
            get
            {
                return Get<string>("id");
            }
        }

        public string pool
        {
            get
            {
                return Get<string>("pool");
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

        public int exposureRequired
        {
            get
            {
                return Get("exposureRequired");
            }
        }

        /// <summary>
        /// x and y are ints. A fractional JSON value fails Convert.ChangeType and reads as 0.
        /// </summary>
        public int x
        {
            get
            {
                return Get("x");
            }
        }

        public int y
        {
            get
            {
                return Get("y");
            }
        }

        public string spriteName
        {
            get
            {
                return Get<string>("spriteName");
            }
        }
    }
}
