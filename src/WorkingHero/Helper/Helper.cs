using UnityEngine;
using WorkingHero.Controller;
using System;


namespace WorkingHero.Helper
{
	/// <summary>
	/// Manager manages your game but helper helps you produce effect obviously.
	/// </summary>
	public class Helper : MonoBehaviour
	{
		/// <summary>
		/// The game controller.
		/// </summary>
		[HideInInspector]
		public GameController gameController;

		/// <summary>
		/// Use this for initialization.
		/// </summary>
		public virtual void Start ()
		{
			// Requires an object tagged GameController in the scene.
			this.gameController = GameObject.FindGameObjectWithTag ("GameController").GetComponent<GameController> ();
		}

		public virtual void Init ()
		{
			// Init can run before Start, so it looks up the controller only if it is still
			// missing.
			if (this.gameController == null)
				this.gameController = GameObject.FindGameObjectWithTag ("GameController").GetComponent<GameController> ();
		}

		public virtual void Refresh ()
		{
		}

		/// <summary>
		/// Executes the call back.
		/// </summary>
		/// <param name="callback"></param>
		public void ExecuteCallback (Action callback)
		{
			// Setting callback to null clears only the local copy.
			if (callback != null) {
				callback ();
				callback = null;
			}
		}
	}

}
