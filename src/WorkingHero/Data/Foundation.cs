/*
 * One foundation entry, with its level cap, a rate, an inborn flag, the property it maps to and
 * the parameters of a linear experience curve.
 */
using SimpleJSON;

namespace WorkingHero.Data
{
    public class Foundation : Model
    {
        public Foundation(JSONNode json)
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

        public int maxLevel
        {
            get
            {
                return Get("maxLevel");
            }
        }

        public int experienceBase
        {
            get
            {
                return Get("experienceBase");
            }
        }

        public int experienceGrowth
        {
            get
            {
                return Get("experienceGrowth");
            }
        }

        public int rate
        {
            get
            {
                return Get("rate");
            }
        }

        public bool inborn
        {
            get
            {
                return Get<bool>("inborn");
            }
        }

        public string propertyKey
        {
            get
            {
                return Get<string>("propertyKey");
            }
        }

        /// <summary>
        /// The required experience is the base plus growth percent of the base for each level above
        /// 1, truncated to an int. Example: base 100, growth 50 and level 3 give 100 + (int)(100 ×
        /// 0.5 × 2) = 200. Level 1 yields exactly the base.
        /// </summary>
        public int GetExperienceRequired(int level)
        {
            return experienceBase + (int)(experienceBase * (experienceGrowth / 100.0f) * (level - 1));
        }
    }
}
