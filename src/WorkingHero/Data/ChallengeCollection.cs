/*
 * Loads the challenges resource at construction, calling Init before it reads jsonNode, and wraps
 * each top-level entry as a Challenge in file order.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace WorkingHero.Data
{
    public class ChallengeCollection : Model
    {
        public List<Challenge> collection = new List<Challenge>();
        public JSONNode GetTaskToday;

        public ChallengeCollection()
            : base("Data/challenges.json")
        {
            Init();
            foreach (JSONNode node in jsonNode.Children)
            {
                collection.Add(new Challenge(node));
            }
        }
    }
}
