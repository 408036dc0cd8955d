/*
 * Binds a UILabel to one key of a Model. Init takes the player as the model, registers this helper
 * in the model's listenedLabels under propertyKey, then refreshes. Refresh writes the model's
 * value for that key as text, running Init first when no model is set yet.
 */
using System.Collections.Generic;
using UnityEngine;
using WorkingHero.Data;

namespace WorkingHero.Helper
{
	public class LabelHelper : Helper
	{

		public UILabel label;
		public JsonSource jsonSource;
		public enum JsonSource
		{
			Player
		}

		public Model propertyModel;
		public string propertyKey;

		public override void Start()
		{
			base.Start();
			label = this.gameObject.GetComponent<UILabel> ();
		}

		public override void Init()
		{
			// Calling Start fills gameController and label even when Init runs before Unity calls
			// Start.
			Start();
			switch (this.jsonSource) {
			case JsonSource.Player:
				propertyModel = gameController.player;
				break;
			}
			// One list per key lets several labels follow the same property.
			if (this.propertyModel.listenedLabels.ContainsKey (propertyKey))
				this.propertyModel.listenedLabels [propertyKey].Add (this);
			else
				this.propertyModel.listenedLabels.Add (propertyKey, new List<LabelHelper>() { this });

			Refresh ();
		}



		public override void Refresh()
		{
			if (propertyModel == null )
				Init ();

			// The value is shown through ToString, so a missing or null value here is not caught.
			label.text = propertyModel[propertyKey].ToString();
		}
	}
}
