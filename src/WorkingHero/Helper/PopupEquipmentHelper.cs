/*
 * Shows a popup for upgrading equipment. Refresh fills the table from the equipment catalog and
 * draws the player's capacity bar, and the table calls OnTableEntryInit for each row. Each row
 * shows either the next purchasable level with a buy button or the max-level text. A buy click
 * calls OnPurchase with the equipment and the level read when the row was drawn. OnPurchase checks
 * energy, cash and capacity in that order and stops at the first failure with a notice. Otherwise
 * it spends cash, runs the equipment's operations, records the action, runs and clears the finish
 * callback, closes the popup and shows a level-up notice.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using WorkingHero.Data;
using WorkingHero.Controller;

namespace WorkingHero.Helper
{
	public class PopupEquipmentHelper : Helper
	{
		public TableHelper table;
		/// <summary>
		/// Set by Init and run at most once, after a successful purchase; it is then cleared so a
		/// later purchase cannot run it again.
		/// </summary>
		public Action OnFinishPopup;

		public UILabel lblEquipmentCapacity;
		public UILabel lblEquipmentAmount;
		public UIProgressBar sliderEquipmentCapacity;

		public PopupEquipmentHelper ()
		{
		}

		public void Init(Action callback = null)
		{
			base.Init ();
			this.OnFinishPopup = callback;

			gameObject.SetActive (true);

			Refresh ();
		}

		public override void Refresh()
		{
			EventDelegate callback = new EventDelegate (this, "OnTableEntryInit");

			table.Init(GameController.equipments.GetCollection<Model>(), callback);

			lblEquipmentCapacity.text = gameController.player.equipmentCapacity.ToString ();
			lblEquipmentAmount.text = gameController.player.equipmentAmount.ToString ();

			// The float casts avoid integer division, so 3 owned of 5 capacity fills the bar to
			// 0.6 instead of 0.
			sliderEquipmentCapacity.value = (float)gameController.player.equipmentAmount / (float)gameController.player.equipmentCapacity;
		}

		public void OnTableEntryInit(Model entry, List<UILabel> labels, List<UIButton> buttons, List<GameObject> gameObjects, GameObject self)
		{
			Equipment equipment = new Equipment (entry.jsonNode);

			// The current level doubles as the key of the next purchase. A player at level 2 sees
			// the name, description and price stored under "levels.2".
			int level = gameController.player.Get ("equipments." + equipment.id + ".level");

			if (level < equipment.maxLevel) {
				labels[0].text = equipment.Get<string> ("levels." + level.ToString () + ".name");
				labels[2].text = "LV. " + level.ToString ();

				labels [1].text = equipment.Get <string> ("levels." + level.ToString () + ".description");
				labels [3].text = string.Format("{0:n0}", equipment.Get<int> ("levels." + level.ToString () + ".price"));
	
				// Register on purchase reward that will do changes on player
				EventDelegate callback = new EventDelegate (this, "OnPurchase");
				// The level is bound when the row is built, so the purchase uses the level shown
				// on that row. The parameter order must match OnPurchase(Equipment, int).
				callback.parameters [0] = new EventDelegate.Parameter (equipment);
				callback.parameters [1] = new EventDelegate.Parameter (level);
				buttons [0].onClick.Add (callback);

				// Level 2 of a maximum of 5 fills the bar to 0.4.
				gameObjects [0].GetComponent<UIProgressBar> ().value = (float)level / (float)equipment.maxLevel;

				gameObjects [1].SetActive (true);
			} else {
				labels[0].text = equipment.Get<string> ("maxLevelName");
				labels[2].text = "[c][ffc400]LV. MAX[/c]";

				labels [1].text = equipment.Get <string> ("maxLevelDescription");
				labels [3].text = string.Empty;

				gameObjects [0].GetComponent<UIProgressBar> ().value = 1;

				gameObjects [1].SetActive (false);
			}
		}

		public void OnPurchase(Equipment equipment, int level)
		{
			gameController.buttonSoundController.PlayBtnPurchase ();
			
			// Refuses when energy is below the negated energyAction. With energyAction at -10,
			// energy 9 is refused and energy 10 passes.
			if (gameController.player.energy < -gameController.player.energyAction) {
				gameController.noticeHelper.StartNotice (GameController.notices.GetNoticeById ("insufficientEnergy"), null);
				return;
			}
			if (equipment.Get<int> ("levels." + level.ToString () + ".price") > gameController.player.cash) {
				gameController.noticeHelper.StartNotice (GameController.notices.GetNoticeById ("insufficientCash"), null);
				return;
			}

			// Equipment marked ignoreCapacity skips the capacity check entirely.
			if (!equipment.ignoreCapacity && gameController.player.equipmentAmount >= gameController.player.equipmentCapacity) {
				gameController.noticeHelper.StartNotice (GameController.notices.GetNoticeById ("insufficientEquipmentCapacity"), null);
				return;
			}

			// Cash is deducted before the operations run. The price comes from the same
			// "levels.<level>" key that the cash check used.
			gameController.player.cash -= equipment.Get<int> ("levels." + level.ToString () + ".price");
			foreach (Operation operation in equipment.operations) {
				operation.Execute (gameController.player, null, new Model (equipment.jsonNode));
			}
			gameController.player.lastAction = 26;
			gameController.Action ();
			// The finish callback runs before ClosePopup and is nulled so it fires only once.
			if (OnFinishPopup != null) {
				OnFinishPopup.Invoke ();
				OnFinishPopup = null;
			}
			gameController.ClosePopup ();
			// The notice gets EndDay as its completion callback and the purchased level's name as
			// its argument.
			gameController.noticeHelper.StartNotice (GameController.notices.GetNoticeById ("levelUp"), gameController.EndDay, equipment.Get<string> ("levels." + level.ToString () + ".name"));
		}
	}
}
