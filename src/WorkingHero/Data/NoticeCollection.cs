/*
 * Loads the notices resource at construction, calling Init before AddCollection reads jsonNode,
 * and offers lookup by id.
 */
using System.Linq;
using System.Collections.Generic;
using SimpleJSON;

namespace WorkingHero.Data
{
    public class NoticeCollection : Model
    {
        public List<Notice> collection = new List<Notice>();

        public JSONNode GetTaskToday;

        public NoticeCollection()
            : base(@"Data/notices.json")
        {
            Init();
            AddCollection();
        }

        public void AddCollection()
        {
            foreach (JSONNode node in jsonNode.Children)
            {
                collection.Add(new Notice(node));
            }
        }

        /// <summary>
        /// A linear search that returns the first notice with a matching id, or null when none
        /// matches.
        /// </summary>
        public Notice GetNoticeById(string id)
        {
            return collection.FirstOrDefault(n => n.id == id);
        }
    }
}
