/*
 * Loads Data/tasks.json, or takes an already parsed node, and wraps each child in a Task. The
 * tasks are kept in collection in source order.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using WorkingHero.Data;

namespace WorkingHero.Data
{
	public class TaskCollection : Model
	{	
		/// <summary>
		/// No constructor here assigns this field, so it holds null until other code sets it.
		/// </summary>
		public SimpleJSON.JSONNode GetTaskToday;
		public List<Task> collection = new List<Task> ();

		public TaskCollection () : base("Data/tasks.json")
		{
			Init ();
			AddCollection ();
		}

		public TaskCollection (JSONNode node) : base(node)
		{
			AddCollection ();
		}

		public void AddCollection ()
		{
			foreach (JSONNode node in jsonNode.Children) {
				collection.Add (new Task(node));
			}
		}
	}
}
