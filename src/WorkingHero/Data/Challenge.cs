/*
 * Read-only accessors over one challenge entry. Each property re-reads the JSON through Model.Get
 * on every access, so a missing or non-numeric integer field reads as 0.
 */
namespace WorkingHero.Data
{
    using SimpleJSON;

    public class Challenge : Model
    {
        public Challenge(JSONNode json)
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

        public int maxLevel
        {
            get
            {
                return Get("maxLevel");
            }
        }

        public int workPosition
        {
            get
            {
                return Get("workPosition");
            }
        }

        public int experience
        {
            get
            {
                return Get("experience");
            }
        }
    }
}
