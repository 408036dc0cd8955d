/*
 * Loads Data/workPositions.json, or takes an already parsed node, and wraps each child as a
 * WorkPosition. Lookups go by level.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using WorkingHero.Data;

namespace WorkingHero.Data
{
	public class WorkPositionCollection : Model
	{
		public List<WorkPosition> collection = new List<WorkPosition> ();
		
		public WorkPositionCollection () : base("Data/workPositions.json")
		{
			Init ();
			AddCollection ();
		}
		
		public WorkPositionCollection (JSONNode node) : base(node)
		{
			AddCollection ();
		}
		
		public void AddCollection ()
		{
			foreach (JSONNode node in jsonNode.Children) {
				collection.Add (new WorkPosition(node));
			}
		}

		public WorkPosition GetByLevel(int level) {
			// Returns the first position whose level equals the argument, or null if none does.
			return collection.FirstOrDefault (p => p.level == level);
		}

		public int GetMaxLevel() {
			// LINQ Max throws InvalidOperationException when collection is empty.
			return collection.Max (p => p.level);
		}
	}
}
