/*
 * Reads one title's id, name, level and exposure cap from its JSON node. TitleCollection matches
 * exposure values against exposureMax.
 */
using UnityEngine;
using SimpleJSON;
using WorkingHero.Data;

namespace WorkingHero.Data
{
	public class Title : Model
	{
		public Title (JSONNode json) : base(json)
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
		
		public int exposureMax {
			get { return Get ("exposureMax"); }
		}
	}
}
