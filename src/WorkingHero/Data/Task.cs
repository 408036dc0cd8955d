/*
 * Gives a read-only view of one task's JSON node. Each property fetches one named field through
 * the base Get, id as a string and the rest as ints. Nothing is cached or computed here, so every
 * read goes back to the node.
 */
using UnityEngine;
using SimpleJSON;
using WorkingHero.Data;

namespace WorkingHero.Data
{
	public class Task : Model
	{
		public Task (JSONNode json) : base(json)
		{
		}

		public string id {
			get { return Get<string> ("id"); }
		}
		
		public int maxLevel {
			get { return Get ("maxLevel"); }
		}
		
		public int taskType {
			get { return Get ("taskType"); }
		}
		
		public int workPosition {
			get { return Get ("workPosition"); }
		}

		public int rate {
			get { return Get ("rate"); }
		}
		
		public int workExperience {
			get { return Get ("workExperience"); }
		}
		
		public int health {
			get { return Get ("health"); }
		}
		
		public int mana {
			get { return Get ("mana"); }
		}
		
		public int attack {
			get { return Get ("attack"); }
		}
		
		public int tackle {
			get { return Get ("tackle"); }
		}
	}
}
