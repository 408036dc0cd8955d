/*
 * Builds a list of Incidents from the default incidents resource, from a given resource path, or
 * from a node that is already parsed. The path constructors call Init to load jsonNode before
 * AddCollection walks its children; the node constructor skips that step. AddFiles instead treats
 * each child as an index entry and loads a separate resource for each id.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

namespace WorkingHero.Data
{
    public class IncidentCollection : Model
    {
        public List<Incident> collection = new List<Incident>();
        public IncidentCollection()
            : base(@"Data/incidents.json")
        {
            Init();
            AddCollection();
        }

        public IncidentCollection(string path)
            : base(path)
        {
            Init();
            AddCollection();
        }

        public IncidentCollection(JSONNode node) 
            : base(node)
        {
            AddCollection();
        }

        /// <summary>
        /// Each child's "id" names a file under Data/incidents. The loaded incidents are appended
        /// to whatever the constructor already put in the collection.
        /// </summary>
        public void AddFiles()
        {
            foreach (JSONNode node in jsonNode.Children)
            {
                var incidentFile = new Model("Data/incidents/" + (string)node["id"] + ".json");
                incidentFile.Init();
                collection.Add(new Incident(incidentFile.jsonNode));
            }
        }

        public void AddCollection()
        {
            foreach (JSONNode node in jsonNode.Children)
            {
                collection.Add(new Incident(node));
            }
        }

        /// <summary>
        /// Returns the first incident whose id matches, or null.
        /// </summary>
        public Incident GetById(string id)
        {
            return collection.FirstOrDefault(i => i.id == id);
        }
    }
}
