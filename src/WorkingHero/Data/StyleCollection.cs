/*
 * Keeps every Style in one list. The parameterless constructor reads Data/styles.json through the
 * base class and Init, then wraps each child node. The JSONNode constructor skips loading and
 * wraps the given node's children. GetStyleById returns the first id match, or null.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using WorkingHero.Data;

namespace WorkingHero.Data
{
	public class StyleCollection : Model
	{
		public List<Style> collection = new List<Style> ();

		public StyleCollection () : base("Data/styles.json")
		{
			Init ();
			AddCollection ();
		}

		public StyleCollection (JSONNode node) : base(node)
		{
			AddCollection ();
		}

		public void AddFiles ()
		{
			foreach (JSONNode node in jsonNode.Children) {
				// Each child is treated as an index entry, and a separate file named by its id is
				// loaded. The result is appended to the same list AddCollection fills, so running
				// both gives two entries per child, and GetStyleById returns the earlier one.
				var styleFile = new Model ("Data/styles/" + (string) node ["id"] + ".json");
				styleFile.Init ();
				collection.Add (new Style(styleFile.jsonNode));
			}
		}

		public void AddCollection ()
		{
			foreach (JSONNode node in jsonNode.Children) {
				collection.Add (new Style(node));
			}
		}

		public Style GetStyleById (string id)
		{
			return collection.FirstOrDefault (s => s.id == id);
		}
	}
}
