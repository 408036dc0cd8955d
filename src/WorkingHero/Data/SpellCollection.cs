/*
 * Holds every spell as a Spell object. The parameterless constructor loads Data/spells.json
 * through the base class and Init, then wraps each child node, while the JSONNode constructor
 * wraps an already parsed node. GetSpellById returns the first id match, or null.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using WorkingHero.Data;

namespace WorkingHero.Data
{
	public class SpellCollection : Model
	{
		public List<Spell> collection = new List<Spell> ();

		public SpellCollection () : base("Data/spells.json")
		{
			Init ();
			AddCollection ();
		}

		public SpellCollection (JSONNode node) : base(node)
		{
			AddCollection ();
		}

		public void AddCollection ()
		{
			foreach (JSONNode node in jsonNode.Children) {
				collection.Add (new Spell(node));
			}
		}

		public Spell GetSpellById (string id)
		{
			return collection.FirstOrDefault (s => s.id == id);
		}
	}
}
