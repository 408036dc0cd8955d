/*
 * Loads every title from Data/titles.json into collection and picks one by exposure.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using WorkingHero.Data;

namespace WorkingHero.Data
{
	public class TitleCollection : Model
	{
		public List<Title> collection = new List<Title> ();

		public TitleCollection () : base ("Data/titles.json")
		{
			Init ();
			AddCollection ();
		}

		public void AddCollection ()
		{
			foreach (JSONNode node in jsonNode.Children) {
				collection.Add (new Title(node));
			}
		}

		public Title GetByExposure(int exposure) {
			// Sorts by exposureMax and takes the last title whose cap is at or below exposure,
			// which is the highest threshold reached. With caps 0, 100 and 500, an exposure of 250
			// gives the 100 title. An exposure below every cap gives null.
			return this.collection.OrderBy (n => n.exposureMax).LastOrDefault (n => n.exposureMax <= exposure);
		}
	}
}
