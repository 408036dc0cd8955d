/*
 * Runs an incident popup that shows the incident's title and its options. Each option button is
 * wired by OnTableEntryInit. A click animates the rows out, waits for the longest fade, optionally
 * shows a rewarded ad, and then applies the option in OnOptionSelectedAfterEffect. An option
 * naming an npc starts a battle whose victory and defeat callbacks decide whether its operations
 * run; any other option runs its operations at once. The result text then replaces the options.
 * OnResultConfirmed closes the popup and, after closing, shows a notice that carries the finish
 * callback. The local mask is switched on when an option is chosen and off once the result is
 * shown.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using WorkingHero.Data;
using WorkingHero.Controller;
using System.Collections;

namespace WorkingHero.Helper
{
	public class PopupIncidentHelper : Helper
	{
		public UILabel incidentTitle;
		public UILabel incidentDescription;
		public TableHelper tblIncidentOptions;

		public UILabel resultTitle;
		public UILabel resultDescription;

		public GameObject objIncidentOptions;
		public GameObject objIncidentResult;

		public Action OnFinishPopup;

		/// <summary>
		/// Kept so that the deferred battle callbacks can read its variables and pass it to
		/// OpenIncidentResult.
		/// </summary>
		public Incident incident;

		public GameObject mask;

		public PopupIncidentHelper ()
		{
		}

		public void Init(Incident incident, Action callback = null)
		{
			base.Init ();

			// A null incident returns right after base.Init, so the popup is not shown and the
			// stored callback is left unchanged.
			if (incident == null) {
				return;
			}

			this.incident = incident;

			this.OnFinishPopup = callback;

			// The controller's disableMask stays off while this popup is open; OnResultConfirmed
			// switches it back on.
			gameController.disableMask.gameObject.SetActive (false);

			gameObject.SetActive (true);

			objIncidentOptions.SetActive (true);
			objIncidentResult.SetActive (false);

			mask.SetActive (false);

			incidentTitle.text = incident.Get<string> ("name");
			incidentDescription.text = incident.Get<string> ("description");

			EventDelegate eventDelegate = new EventDelegate (this, "OnTableEntryInit");
			// Options are fetched in the order given by randomOptionSequence, and the table is
			// refreshed explicitly after Init.
			tblIncidentOptions.Init (incident.GetCollection<Model> ("options", incident.randomOptionSequence), eventDelegate);
			tblIncidentOptions.Refresh ();
		}

		public void OnTableEntryInit(Model entry, List<UILabel> labels, List<UIButton> buttons, List<GameObject> gameObjects, GameObject self)
		{
			// Rows without a button get no click handler and no slide start position.
			if (buttons.Count > 0 && buttons [0] != null) {
				EventDelegate onOptionSelected = new EventDelegate (this, "OnOptionSelected");
				onOptionSelected.parameters [0] = new EventDelegate.Parameter (entry);
				onOptionSelected.parameters [1] = new EventDelegate.Parameter (self);

				// The slide start depends on the row's sibling index. Index 0 starts at y=-60 and
				// index 2 at y=-280 (-60 - 2*110).
				self.GetComponent<TweenPosition> ().from = new Vector3 (0, -60 - self.transform.GetSiblingIndex () * 110, 0);

				EventDelegate.Add (buttons [0].onClick, onOptionSelected);
			}
		}

		public void OnOptionSelected(Model entry, GameObject self)
		{
			mask.SetActive (true);
			gameController.buttonSoundController.PlayBtnOK2();

			self.GetComponent<TweenPosition> ().PlayForward ();
			// Only the chosen row's fade is delayed by one second, so it fades after the others.
			self.GetComponent<TweenAlpha>().delay = 1f;
			// These tweens come from the parent, so the list includes the chosen row itself along
			// with all its siblings.
			TweenAlpha[] tweens = self.transform.parent.GetComponentsInChildren<TweenAlpha> ();
			float delay = 0;
			foreach (TweenAlpha tween in tweens) {
				tween.PlayForward ();
				// The wait is the longest duration plus delay. Tweens of 0.5+0 and 0.5+1 seconds
				// give a wait of 1.5 seconds.
				delay = Math.Max (delay, tween.duration + tween.delay);
			}

			StartCoroutine (CheckShowAd (entry, delay));
		}

		IEnumerator CheckShowAd(Model entry, float waitseconds)
		{
			// Resets the result fade first, so that it plays from its start when the result is
			// shown.
			objIncidentResult.GetComponent<TweenAlpha> ().ResetToBeginning ();
			yield return new WaitForSeconds (waitseconds);

			IncidentOption option = new IncidentOption (entry.jsonNode);
			if (option.showAd) {
				// When the option asks for an ad, its effect is deferred to the ad manager's
				// default callback instead of running here.
				gameController.adManager.defaultCallback = () => OnOptionSelectedAfterEffect(entry, waitseconds);
				gameController.adManager.CheckShowRewardedAd ();
			} else {
				OnOptionSelectedAfterEffect(entry, waitseconds);
			}
		}

		public void OnOptionSelectedAfterEffect(Model entry, float waitseconds)
		{
			IncidentOption option = new IncidentOption (entry.jsonNode);

			if (!string.IsNullOrEmpty (option.npc)) {
				// Shared by the battle outcomes: runs the option's operations with the incident's
				// variables, then opens the incident result.
				Action executeOperationCallback = () => {
					foreach (Operation operation in option.operations) {
						operation.Execute (gameController.player, incident.variables, entry);
					}
					gameController.OpenIncidentResult (incident);
				};
				
				// resultType 1 and any unlisted value apply the operations on victory and finish
				// on defeat. Type 2 reverses this, and type 3 applies them on either outcome.
				switch (option.resultType) {
				case 1:
					gameController.battleController.victoryCallback = () => {
						executeOperationCallback.Invoke ();
					};
					gameController.battleController.defeatCallback = () => {
						ExecuteCallback (OnFinishPopup);
					};
					break;
				case 2:
					gameController.battleController.victoryCallback = () => {
						ExecuteCallback (OnFinishPopup);
					};
					gameController.battleController.defeatCallback = () => {
						executeOperationCallback.Invoke ();
					};
					break;
				case 3:
					gameController.battleController.victoryCallback = () => {
						executeOperationCallback.Invoke ();
					};
					gameController.battleController.defeatCallback = () => {
						executeOperationCallback.Invoke ();
					};
					break;
				default:
					gameController.battleController.victoryCallback = () => {
						executeOperationCallback.Invoke ();
					};
					gameController.battleController.defeatCallback = () => {
						ExecuteCallback (OnFinishPopup);
					};
					break;
				}
				
				// The battle starts only after both callbacks have been assigned.
				gameController.GoBattle (option.npc);
			} else {
				foreach (Operation operation in option.operations) {
					operation.Execute (gameController.player, incident.variables, entry);
				}
			}

			// The result text is filled on both paths, including right after a battle has been
			// started.
			resultTitle.text = option.Get<string> ("description");
			resultDescription.text = option.Get<string> ("result");

			objIncidentOptions.SetActive (false);
			objIncidentResult.SetActive (true);
			objIncidentResult.GetComponent<TweenAlpha> ().PlayForward ();

			mask.SetActive (false);
		}

		public void OnResultConfirmed()
		{
			gameController.disableMask.gameObject.SetActive (true);
			// The notice is deferred through closePopupCallBack, so it starts after ClosePopup and
			// passes the finish callback on.
			gameController.closePopupCallBack = () => {
				gameController.noticeHelper.StartNotice (1, OnFinishPopup);
			};
			gameController.ClosePopup ();
		}
	}
}
