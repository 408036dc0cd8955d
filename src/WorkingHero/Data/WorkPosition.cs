/*
 * Exposes one work position's id, name, level, required work experience and daily and monthly
 * salary from its JSON node. WorkPositionCollection looks positions up by level.
 */
using UnityEngine;
using SimpleJSON;
using WorkingHero.Data;

namespace WorkingHero.Data
{
	public class WorkPosition : Model
	{
		public WorkPosition (JSONNode json) : base(json)
		{
		}
		
		public string id {
			get { return Get<string> ("id"); }
		}

		public string name {
			get { return Get<string> ("name"); }
		}
		
		public int level {
			get { return Get ("level"); }
		}
		
		public int workExperience {
			get { return Get ("workExperience"); }
		}
		
		public int dailySalary {
			get { return Get ("dailySalary"); }
		}
		
		public int monthlySalary {
			get { return Get ("monthlySalary"); }
		}
	}
}
