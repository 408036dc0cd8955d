/*
 * Drives the exploration map. Refresh rebuilds one button per district, greys out those needing
 * more exposure than the player has, and wires each click to OnDistrictSelected. Selecting a
 * district shows its text and a progress bar: the player's recorded explore stories for it against
 * all explore stories with that pool. OnExploreClick checks energy and exposure, then draws a
 * weighted random incident from the district pool plus hk00 and spends the action. It records the
 * story on the player and opens it, ending the day after it closes, or at once if nothing was
 * drawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WorkingHero.Helper;
using WorkingHero.Data;
using System.Linq;
using WorkingHero.Controller;

namespace WorkingHero.Helper
{
	public class FieldHelper : Helper
	{
		public GameObject objMap;
		public GameObject objDistrictPrefab;
		public GameObject objExploreButton;
		public GameObject objProgress;
		public UILabel lblProgress;
		public UILabel lblDistrictName;
		public UILabel lblDistrictDescription;
		public UIProgressBar sliderProgress;

		private District selectedDistrict;

		/// <summary>
		/// Blanks the labels and hides the explore button and progress until a district is picked,
		/// then builds the map.
		/// </summary>
		public void Init (Action callback = null)
		{
			base.Init ();
			lblDistrictName.text = string.Empty;
			lblDistrictDescription.text = "請在地圖選擇地區";
			objExploreButton.SetActive(false);
			objProgress.SetActive(false);
			Refresh ();
		}

		public override void Refresh ()
		{
			// Old buttons are destroyed first, so repeated refreshes do not stack duplicates.
			NGUITools.DestroyChildren(objMap.transform);
			DistrictCollection districts = new DistrictCollection();

			foreach(District district in districts.collection){

				GameObject obj = NGUITools.AddChild(objMap, objDistrictPrefab);
				obj.name = district.id;
				obj.GetComponent<UISprite>().spriteName = district.spriteName;
				if(district.exposureRequired > gameController.player.exposure){
					obj.GetComponent<UISprite>().color = new Color(0.4f,0.4f,0.4f,1f);
				}
				obj.transform.localPosition = new Vector3(district.x, district.y);
				EventDelegate d = new EventDelegate(this, "OnDistrictSelected");
				// The district is bound as the click's first parameter, so OnDistrictSelected
				// receives it directly.
				d.parameters[0] = new EventDelegate.Parameter(district);
				EventDelegate.Add(obj.GetComponent<UIButton>().onClick, d);
			}

			// Reapplies the previous selection so its labels and progress match current player
			// data.
			if (selectedDistrict != null) {
				OnDistrictSelected (selectedDistrict); 
			}
		}

		public void OnDistrictSelected (District district)
		{
			selectedDistrict = district;
			lblDistrictName.text = district.name;
			lblDistrictDescription.text = district.description;
			objExploreButton.SetActive(true);
			objProgress.SetActive(true);
			
			int groupProgress = gameController.player.GetCollection<Model>("stories", false).Count(m => 
			                                                                                       m.Get<string>("pool") == selectedDistrict.id
			                                                                                       && m.Get<bool>("isForExplore")
			                                                                                       );
			int maxProgress = GameController.stories.collection.Count(i => i.pool == selectedDistrict.id && i.isForExplore);
			// Example: 3 of 8 gives 0.375 and the label 37%, truncated, not rounded. With no
			// explore stories, both the bar and the label show 0.
			sliderProgress.value = maxProgress > 0 ? (float)groupProgress / (float)maxProgress : 0f;
			lblProgress.text = (maxProgress > 0 ? ((int)(sliderProgress.value * 100)).ToString() : "0") + "%";
		}

		public void OnExploreClick ()
		{
			gameController.buttonSoundController.PlayBtnOK3();
			// Energy must be at least -energyAction: with energyAction -10, energy 9 is refused
			// and 10 passes.
			if (gameController.player.energy < -gameController.player.energyAction) {
				gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("insufficientEnergy"));
				return;
			}      

			if (selectedDistrict.exposureRequired > gameController.player.exposure) {
				gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("insufficientExposure"));
				return;
			}

			int sumRate = 0;
			Incident toStart = null;

			List<Incident> candidates = new List<Incident>();

			// Candidates come from the district's pool or hk00 with a closed counter below 1. The
			// last story played and any failing Validate for the player are left out.
			foreach (Incident incident in GameController.stories.collection.Where(i => (i.pool == selectedDistrict.pool || i.pool == "hk00")
                                                                                     && gameController.player.Get<int>("stories." + i.id + ".closed") < 1)) {
				if (incident.id != gameController.player.lastStoryId && incident.Validate (gameController.player)) {
					sumRate = sumRate + GetFieldIncidentRate(incident);
					candidates.Add (incident);
				}
			}

			// Roll from 1 to sumRate inclusive. With no candidates, sumRate is 0 and the roll is
			// 1, so the loop finds nothing and the day just ends.
			int randNum = UnityEngine.Random.Range(1, sumRate + 1);
		
			int currentSum = 0;
			System.Random rnd = new System.Random();
			// Weighted pick: rates are summed in shuffled order until the sum reaches the roll.
			// With rates 5 and 15 the roll is 1 to 20, giving chances of 5/20 and 15/20 whatever
			// the order.
			foreach(Incident incident in candidates.OrderBy(x => rnd.Next()))
			{
				currentSum += GetFieldIncidentRate (incident);
				if (randNum <= currentSum) {
					toStart = incident;
					break;
				}
			}

			// The action is spent before the story is written, whether or not an incident was
			// drawn.
			gameController.player.lastAction = (int)ACTIONS.TravelToDistrict;
			gameController.Action ();
			if (toStart != null) {
				gameController.player.Set("stories." + toStart.id + ".id", toStart.id);
				gameController.player.Set("stories." + toStart.id + ".pool", toStart.pool);
				gameController.player.Set("stories." + toStart.id + ".count", gameController.player.Get<int>("stories." + toStart.id + ".count") + 1);
				// Once-only stories get closed set to 1, which the candidate filter then excludes
				// on later explores.
				gameController.player.Set("stories." + toStart.id + ".closed", toStart.Get<bool>("onceOnly") ? 1 : 0);
				gameController.player.Set("stories." + toStart.id + ".isForExplore", toStart.Get<bool>("isForExplore").ToString());
				gameController.player.lastStoryId = toStart.id;
				// The day ends through the callback, after the incident closes.
				gameController.OpenTriggerIncident(toStart, () => gameController.EndDay());
			}
			else {
				gameController.EndDay();
			}
		}

		/// <summary>
		/// Incidents with neutraility 1 scale by luck using integer division: rate 30 and luck 15
		/// give 30 * 115 / 100 = 34. Others keep their rate.
		/// </summary>
		private int GetFieldIncidentRate(Incident incident){
			return incident.neutraility == 1 ? (incident.rate * (100 + gameController.player.luck))/100 : incident.rate;
		}
	}
}
