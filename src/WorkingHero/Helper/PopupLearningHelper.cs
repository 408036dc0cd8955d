/*
 * Shows a skill-learning popup with three tables: foundations, spells and styles. Each row
 * callback fills the row's labels and wires its click to a handler for that kind. The click
 * handler shows details and stores the selection in the selected* fields. OnPurchase reads only
 * those fields, so it relies on a prior click to have set them. It checks energy, max level and
 * experience, then raises the stored level by one and deducts the experience. For spells and
 * styles it also records the id. It then records the action, runs the finish callback, closes the
 * popup and shows a level-up notice that ends the day.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using WorkingHero.Data;
using WorkingHero.Controller;

namespace WorkingHero.Helper
{
	public class PopupLearningHelper : Helper
	{
		public TableHelper tableFoundation;
		public TableHelper tableSpell;
		public TableHelper tableStyle;
		public Action OnFinishPopup;

		public GameObject skillInfo;
		public UILabel lblName;
		public UILabel lblDescription;
		public UILabel lblFunction;
		public UILabel lblLevel;
		public UILabel lblExperience;

		public UISprite sprStyle;

		public GameObject infoEmpty;
		public GameObject infoSelected;

		/// <summary>
		/// Selection state written by each click handler and read by OnPurchase. For foundations,
		/// selectedKey and selectedId are null, so no id is written.
		/// </summary>
		private string selectedKey = null;
		private string selectedId = null;
		private int selectedLevel;
		private string selectedLevelKey = null;
		private int selectedMaxLevel;
		private int selectedExperienceRequired;

		public PopupLearningHelper ()
		{
		}

		public void Init(Action callback = null)
		{
			base.Init ();
			this.OnFinishPopup = callback;

			// Each Init resets the detail panel to its empty state until a row is clicked.
			sprStyle.gameObject.SetActive (false);
			skillInfo.SetActive (true);
			gameObject.SetActive (true);
			infoEmpty.SetActive (true);
			infoSelected.SetActive (false);

			Refresh ();
		}

		public override void Refresh()
		{
			EventDelegate callbackFoundation = new EventDelegate (this, "OnFoundationTableEntryInit");
			tableFoundation.Init (GameController.foundations.GetCollection<Model> (), callbackFoundation);

			EventDelegate callbackSpell = new EventDelegate (this, "OnSpellTableEntryInit");
			tableSpell.Init (GameController.spells.GetCollection<Model> (), callbackSpell);

			EventDelegate callbackStyle = new EventDelegate (this, "OnStyleTableEntryInit");
			tableStyle.Init (GameController.styles.GetCollection<Model> (), callbackStyle);
		}

		public void OnFoundationTableEntryInit(Model entry, List<UILabel> labels, List<UIButton> buttons, List<GameObject> gameObjects, GameObject self)
		{
			Foundation foundation = new Foundation (entry.jsonNode);

			int level = gameController.player.Get<int> (foundation.propertyKey);

			labels[0].text = foundation.Get<string> ("name");
			labels[1].text = foundation.Get<string> ("function");

			// When the player's cap equals the full max, the label reads "LV. 2/5". When the cap
			// is lower, it reads "LV. 2/3/5": level, current cap, then absolute max.
			if (GetMaxLevel(foundation) == foundation.maxLevel) {
				labels[2].text = level < foundation.maxLevel ? "LV. " + level + "/" + foundation.maxLevel : "[c][ffc400]LV. MAX[/c]";
			} else {
				labels[2].text = level < foundation.maxLevel ? "LV. " + level + "/" + GetMaxLevel(foundation) + "/" + foundation.maxLevel : "[c][ffc400]LV. MAX[/c]";
			}

			EventDelegate callback = new EventDelegate (this, "OnFoundationTableEntryClick");
			callback.parameters [0] = new EventDelegate.Parameter (foundation);
			callback.parameters [1] = new EventDelegate.Parameter (level);

			buttons [0].onClick.Add (callback);

			gameObjects [0].GetComponent<UIProgressBar>().value = (float) level / (float) foundation.maxLevel;
			// The second bar shows the cap as a fraction of the max, so a cap of 3 out of 5 gives
			// 0.6.
			gameObjects [3].GetComponent<UIProgressBar>().value = (float) GetMaxLevel(foundation) / (float) foundation.maxLevel;

			gameObjects [1].SetActive (false);
		}

		public void OnFoundationTableEntryClick(Foundation foundation, int level)
		{
			lblName.text = foundation.Get<string> ("name");
			lblDescription.text = foundation.Get<string> ("description");
			lblFunction.text = foundation.Get<string> ("function");
			lblLevel.text = "LV. " + level.ToString ();
			lblExperience.text = foundation.GetExperienceRequired (level).ToString ();

			// For updates
			selectedKey = null;
			selectedId = null;
			selectedLevel = level;
			// Foundation upgrades stop at the player's cap from GetMaxLevel rather than at the
			// absolute max.
			selectedMaxLevel = GetMaxLevel (foundation);
			selectedLevelKey = foundation.propertyKey;
			selectedExperienceRequired = foundation.GetExperienceRequired (level);

			skillInfo.SetActive (true);
			infoEmpty.SetActive (false);
			infoSelected.SetActive (true);
		}

		public void OnSpellTableEntryInit(Model entry, List<UILabel> labels, List<UIButton> buttons, List<GameObject> gameObjects, GameObject self)
		{
			Spell spell = new Spell (entry.jsonNode);

			int level = gameController.player.Get<int> ("spells." + spell.id + ".level");

			// Unlearned spells (level 0 or less) hide their row and get no click handler.
			if (level <= 0) {
				self.SetActive (false);
				return;
			}

			labels[0].text = spell.Get<string> ("name");
			labels[1].text = spell.GetFunctionText (level);
			labels[2].text = level < spell.maxLevel ? "LV. " + level : "[c][ffc400]LV. MAX[/c]";

			EventDelegate callback = new EventDelegate (this, "OnSpellTableEntryClick");
			callback.parameters [0] = new EventDelegate.Parameter (spell);
			callback.parameters [1] = new EventDelegate.Parameter (level);

			buttons [0].onClick.Add (callback);

			gameObjects [0].GetComponent<UIProgressBar>().value = (float) level / (float) spell.maxLevel;

			gameObjects [1].SetActive (false);
		}

		public void OnSpellTableEntryClick(Spell spell, int level)
		{
			lblName.text = spell.Get<string> ("name");
			lblDescription.text = spell.Get<string> ("description");
			// The detail panel shows the effect of the next level, while the row shows the current
			// one.
			lblFunction.text = spell.GetFunctionText (level + 1);
			lblLevel.text = "LV. " + level.ToString ();
			lblExperience.text = spell.GetExperienceRequired (level).ToString ();

			// For updates
			selectedKey = "spells." + spell.id + ".id";
			selectedId = spell.id;
			selectedLevel = level;
			selectedMaxLevel = spell.maxLevel;
			selectedLevelKey = "spells." + spell.id + ".level";
			selectedExperienceRequired = spell.GetExperienceRequired (level);

			skillInfo.SetActive (true);
			infoEmpty.SetActive (false);
			infoSelected.SetActive (true);
		}

		public void OnStyleTableEntryInit(Model entry, List<UILabel> labels, List<UIButton> buttons, List<GameObject> gameObjects, GameObject self)
		{
			Style style = new Style (entry.jsonNode);

			int level = gameController.player.Get<int> ("styles." + style.id + ".level");

			if (level <= 0) {
				self.SetActive (false);
				return;
			}
			
			labels[0].text = style.Get<string> ("name");
			labels[1].text = style.GetFunctionText (level);
			labels[2].text = level < style.maxLevel ? "LV. " + level : "[c][ffc400]LV. MAX[/c]";
			// Style rows also show the style type and the mana cost at the current level. Unlike
			// the other kinds, gameObjects[1] is shown for styles.
			labels[3].text = style.Get<string> ("styleType");
			labels[4].text = style.GetManaRequired (level).ToString ();
			
			EventDelegate callback = new EventDelegate (this, "OnStyleTableEntryClick");
			callback.parameters [0] = new EventDelegate.Parameter (style);
			callback.parameters [1] = new EventDelegate.Parameter (level);
			
			buttons [0].onClick.Add (callback);
			
			gameObjects [0].GetComponent<UIProgressBar>().value = (float) level / (float) style.maxLevel;
			
			gameObjects [1].SetActive (true);
		}
		
		public void OnStyleTableEntryClick(Style style, int level)
		{
			lblName.text = style.Get<string> ("name");
			lblDescription.text = style.Get<string> ("description");
			lblFunction.text = style.GetFunctionText (level + 1);
			lblLevel.text = "LV. " + level.ToString ();
			lblExperience.text = style.GetExperienceRequired (level).ToString ();
			
			// For updates
			selectedKey = "styles." + style.id + ".id";
			selectedId = style.id;
			selectedLevel = level;
			selectedMaxLevel = style.maxLevel;
			selectedLevelKey = "styles." + style.id + ".level";
			selectedExperienceRequired = style.GetExperienceRequired (level);
			
			skillInfo.SetActive (true);
			infoEmpty.SetActive (false);
			infoSelected.SetActive (true);
		}

		public void OnPurchase()
		{
			gameController.buttonSoundController.PlayBtnPurchase();
			if (gameController.player.energy < -gameController.player.energyAction) {
				gameController.noticeHelper.StartNotice (GameController.notices.GetNoticeById ("insufficientEnergy"), null);
				return;
			}
			// Before any row is clicked, both values are 0, so this stops the purchase with the
			// maxLevel notice. A level 3 selection with max 3 stops here too.
			if (selectedLevel >= selectedMaxLevel) {
				gameController.noticeHelper.StartNotice (GameController.notices.GetNoticeById ("maxLevel"), null);
				return;
			}
			if (gameController.player.experience < selectedExperienceRequired) {
				gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("insufficientExperience"), null);
				return;
			}

			// Math.Min keeps the new level within selectedMaxLevel, the foundation cap or the
			// spell or style max.
			gameController.player.Set(selectedLevelKey, Math.Min(selectedMaxLevel, selectedLevel + 1));
			gameController.player.experience -= selectedExperienceRequired;
			// Only spells and styles set selectedId, so foundations skip this write.
			if (!string.IsNullOrEmpty(selectedId)) {
				gameController.player.Set(selectedKey, selectedId);
			}
			gameController.player.lastAction = 23;
			gameController.Action ();
			if (OnFinishPopup != null) {
				OnFinishPopup.Invoke ();
				OnFinishPopup = null;
			}
			gameController.ClosePopup ();
			// lblName still holds the name of the last clicked entry, which becomes the notice
			// argument.
			gameController.noticeHelper.StartNotice (GameController.notices.GetNoticeById ("levelUp"), gameController.EndDay, lblName.text);
		}

		/// <summary>
		/// Returns the player's "&lt;propertyKey&gt;Max" value, capped at the foundation's
		/// maxLevel, and treats 0 as no cap. With maxLevel 5, a stored 3 gives 3, a stored 8 gives
		/// 5 and a stored 0 gives 5.
		/// </summary>
		private int GetMaxLevel(Foundation foundation)
		{
			int maxLevel = Math.Min (foundation.maxLevel, gameController.player.Get<int> (foundation.propertyKey + "Max"));
			if (maxLevel == 0) {
				maxLevel = foundation.maxLevel;
			}
			return maxLevel;
		}
	}
}
