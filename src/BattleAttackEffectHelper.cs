/*
 * Plays paired hit, miss and mana effects for the enemy side and the player side. Each Forward
 * method starts tweens, sets label text and shows sprite animations. Its Reverse partner rewinds
 * the same tweens and hides those objects, so callers pair them. The explode variants wrap the
 * plain hit with a camera shake and a crit animation. Hit and miss share one object's
 * TweenPosition components, picked by index: 0 for the hit movement and 1 for the miss movement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WorkingHero.Helper;

public class BattleAttackEffectHelper : WorkingHero.Helper.Helper
{
	public TweenColor enemyColor;
	public TweenPosition enemyPos;
	public UILabel enemyHpText;
	public UISpriteAnimation enemyHitEffect;

	public TweenAlpha playerHitAlpha;
	public TweenPosition playerHitPos;
	public UILabel playerHpText;

	public TweenAlpha playerManaAlpha;
	public UILabel playerManaText;
	public UILabel comManaText;

	public UISpriteAnimation playerMissEffect;
	public UISpriteAnimation enemyMissEffect;

	public UISpriteAnimation playerCritHitEffect;
	public UISpriteAnimation enemyCritHitEffect;

	public float magnitude = 0.5f;

	private float interval = 0.1f;
	private float time = 2.0f;
	private double increase;
	private float targetValue;
	private float t;
	private double currentValue;


	#region Com Func

	/// <summary>
	/// Tints the enemy from translucent red back to white, plays the first TweenPosition, and shows
	/// str with all of the HP label's tweeners. It shows the ordinary hit animation only when
	/// isExplode is false, because the explode variant shows the crit effect instead.
	/// </summary>
	public void PlayComHitForward(string str, bool isExplode = false)
	{
		enemyColor.PlayForward ();
		// enemyColor is shared with PlayComManaForward, which writes its own colours, so each
		// caller assigns both ends.
		enemyColor.from = new Color (1, 0.3f, 0.3f, 0.7f);
		enemyColor.to = new Color (1, 1, 1, 1);

		// Index 0 is the hit movement and index 1 is the miss movement, so the object needs two
		// TweenPosition components for the miss methods to work.
		enemyPos.gameObject.GetComponents<TweenPosition> () [0].PlayForward ();
		enemyHpText.gameObject.SetActive (true);
		enemyHpText.text = str;
		UITweener[] uit = enemyHpText.GetComponents<UITweener> ();
		foreach (var item in uit) {
			item.PlayForward ();
		}
		if (!isExplode) {
			enemyHitEffect.gameObject.SetActive (true);
			enemyHitEffect.Play ();
		}
	}

	/// <summary>
	/// Sets from to white before rewinding so the rewound tint shows untinted, then rewinds the
	/// movement, the hit animation and the label tweeners, and hides them.
	/// </summary>
	public void PlayComHitReverse()
	{
		enemyColor.from = new Color (1, 1, 1, 1);
		enemyColor.ResetToBeginning ();

		enemyPos.gameObject.GetComponents<TweenPosition> () [0].ResetToBeginning ();

		enemyHitEffect.ResetToBeginning ();

		enemyHitEffect.gameObject.SetActive (false);
		enemyHpText.gameObject.SetActive (false);
		UITweener[] uit = enemyHpText.GetComponents<UITweener> ();
		foreach (var item in uit) {
			item.ResetToBeginning ();
		}
	}

	/// <summary>
	/// Uses the second TweenPosition, so a miss moves the enemy differently from a hit.
	/// </summary>
	public void PlayComMissForward()
	{
		enemyPos.gameObject.GetComponents<TweenPosition> () [1].PlayForward ();
		enemyMissEffect.gameObject.SetActive (true);
		enemyMissEffect.Play ();
	}

	public void PlayComMissReverse()
	{
		enemyPos.gameObject.GetComponents<TweenPosition> () [1].ResetToBeginning ();
		enemyMissEffect.ResetToBeginning ();
		enemyMissEffect.gameObject.SetActive (false);
	}

	/// <summary>
	/// time is handed to the camera shake as its length in seconds.
	/// </summary>
	public void PlayComExplodeHitForward(string str, float time)
	{
		PlayComHitForward (str, true);
		ShakeCameraEffect (time);
		enemyCritHitEffect.gameObject.SetActive (true);
		enemyCritHitEffect.Play ();
	}

	/// <summary>
	/// Runs the plain hit reversal first, then hides the crit animation that only the explode
	/// variant shows.
	/// </summary>
	public void PlayComExplodeHitReverse()
	{
		PlayComHitReverse ();
		enemyCritHitEffect.gameObject.SetActive (false);
	}

	#endregion


	#region Player Func

	/// <summary>
	/// The player's hit fades an overlay in with playerHitAlpha instead of tinting, and moves
	/// playerHitPos with its first TweenPosition.
	/// </summary>
	public void PlayPlayerHitForward(string str)
	{
		playerHitAlpha.gameObject.SetActive (true);
		playerHitAlpha.PlayForward ();

		playerHitPos.gameObject.GetComponents<TweenPosition> () [0].PlayForward ();

		playerHpText.gameObject.SetActive (true);
		playerHpText.text = str;
		UITweener[] uit = playerHpText.GetComponents<UITweener> ();
		foreach (var item in uit) {
			item.PlayForward ();
		}
	}

	public void PlayPlayerHitReverse()
	{
		playerHitAlpha.ResetToBeginning ();
		playerHitAlpha.gameObject.SetActive (false);

		playerHitPos.gameObject.GetComponents<TweenPosition> () [0].ResetToBeginning ();

		playerHpText.gameObject.SetActive (false);
		UITweener[] uit = playerHpText.GetComponents<UITweener> ();
		foreach (var item in uit) {
			item.ResetToBeginning ();
		}
	}

	public void PlayPlayerExplodeHitForward(string str, float time)
	{
		PlayPlayerHitForward (str);
		ShakeCameraEffect (time);
		playerCritHitEffect.gameObject.SetActive (true);
		playerCritHitEffect.Play ();
	}

	public void PlayPlayerExplodeHitReverse()
	{
		PlayPlayerHitReverse ();
		playerCritHitEffect.gameObject.SetActive (false);
	}

	/// <summary>
	/// Uses the second TweenPosition on playerHitPos, matching the index split used for the enemy.
	/// </summary>
	public void PlayPlayerMissForward()
	{
		playerHitPos.gameObject.GetComponents<TweenPosition> () [1].PlayForward ();
		playerMissEffect.Play ();
		playerMissEffect.gameObject.SetActive (true);

	}

	public void PlayPlayerMissReverse()
	{
		playerHitPos.gameObject.GetComponents<TweenPosition> () [1].ResetToBeginning (); 
		playerMissEffect.ResetToBeginning ();
		playerMissEffect.gameObject.SetActive (false);
	}

	/// <summary>
	/// Shows str on the mana label with all its tweeners and fades the mana overlay in.
	/// </summary>
	public void PlayPlayerManaForward(string str)
	{
		playerManaAlpha.gameObject.SetActive (true);
		playerManaAlpha.PlayForward ();

		playerManaText.gameObject.SetActive (true);
		playerManaText.text = str;
		UITweener[] uit = playerManaText.GetComponents<UITweener> ();
		foreach (var item in uit) {
			item.PlayForward ();
		}
	}

	public void PlayPlayerManaReverse()
	{
		playerManaAlpha.ResetToBeginning ();
		playerManaAlpha.gameObject.SetActive (false);

		playerManaText.gameObject.SetActive (false);
		UITweener[] uit = playerManaText.GetComponents<UITweener> ();
		foreach (var item in uit) {
			item.ResetToBeginning ();
		}
	}

	#endregion


	/// <summary>
	/// Reuses enemyColor with a white-to-yellow range. PlayComManaReverse rewinds it without
	/// changing from, so the rewound colour is the white set here.
	/// </summary>
	public void PlayComManaForward(string str)
	{
		enemyColor.PlayForward ();
		enemyColor.from = new Color (1, 1, 1, 1);
		enemyColor.to = new Color (1, 1, 0.1f, 1);

		comManaText.gameObject.SetActive (true);
		comManaText.text = str;
		UITweener[] uit = comManaText.GetComponents<UITweener> ();
		foreach (var item in uit) {
			item.PlayForward ();
		}
	}

	public void PlayComManaReverse()
	{
		enemyColor.ResetToBeginning ();

		comManaText.gameObject.SetActive (false);
		UITweener[] uit = comManaText.GetComponents<UITweener> ();
		foreach (var item in uit) {
			item.ResetToBeginning ();
		}
	}




	/// <summary>
	/// Same stepping as BarEffectHelper: increase is targetValue / time * interval, and Delay is
	/// scheduled every interval seconds starting at once.
	/// </summary>
	public void Repeat()
	{ 
		// flatten the interval
		increase = ((double)targetValue) / ((double)time) * ((double)interval);
		InvokeRepeating ("Delay", 0, interval);
	}
	/// <summary>
	/// Adds increase until t passes time, then cancels itself. Unlike BarEffectHelper it refreshes
	/// no UI and does not reset t or currentValue.
	/// </summary>
	void Delay()
	{
		t += interval;
		if (t <= time) {
			currentValue += increase;
		} else {
			CancelInvoke ("Delay");
		}
	}


	/// <summary>
	/// Shake runs as a coroutine on this component, one frame per step.
	/// </summary>
	public void ShakeCameraEffect(float duration)
	{
		StartCoroutine (Shake (duration));
	}

	IEnumerator Shake(float duration)
	{
		float elapsed = 0.0f;

		// Saved so the last line can put the camera back; during the shake only its z is kept.
		Vector3 originalCamPos = Camera.main.transform.position;

		print (originalCamPos);
		while (elapsed < duration) {

			elapsed += Time.deltaTime;          

			float percentComplete = elapsed / duration;         
			// damper stays 1 for the first three quarters and falls to 0 over the last quarter. At
			// 50% it is 1 - clamp(-1) = 1, at 87.5% it is 1 - 0.5 = 0.5, and at 100% it is 0.
			float damper = 1.0f - Mathf.Clamp (4.0f * percentComplete - 3.0f, 0.0f, 1.0f);

			// map value to [-1, 1]
			float x = UnityEngine.Random.value * 2.0f - 1.0f;
			float y = UnityEngine.Random.value * 2.0f - 1.0f;
			x *= magnitude * damper;
			y *= magnitude * damper;

			// x and y are offsets from the world origin rather than from originalCamPos, since
			// only z is taken from the saved position.
			Camera.main.transform.position = new Vector3 (x, y, originalCamPos.z);
			yield return null;
		}
		// When the shake ends, the camera goes back to where it was.
		Camera.main.transform.position = originalCamPos;
	}
}
