/*
 * Shows a skill banner. Play rewinds every child UITweener, sets the sprite to id and places the
 * label and background for the player's or the opponent's side. It then plays all tweens and waits
 * until 0.6 seconds before the longest one ends. The two context-menu entries run Play from the
 * editor with fixed sprite names for each side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WorkingHero.Helper;

public class BattleSkillEffectHelper : WorkingHero.Helper.Helper
{
	public UISprite skillLabel;
	public UITweener[] tweeners;
	public TweenPosition tweenBg;
	public TweenPosition tweenLabel;

	public float labelPositionPlayer = -300;
	public float labelPositionOpponenet = 348;
	public float bgPositionPlayer = 1000;
	public float bgPositionOpponenet = -1000;

	[ContextMenu ("PlayerStyle")]
	public void testPlayer()
	{
		gameObject.SetActive (true);
		StartCoroutine (Play("nt8522", true));
	}

	[ContextMenu ("OpponenetStyle")]
	public void testOpponenet ()
	{
		gameObject.SetActive (true);
		StartCoroutine (Play ("nt1304", false));
	}

	public IEnumerator Play(string id, bool selfSide = false)
	{
		Reset ();
		skillLabel.spriteName = id;
		// Collected again after Reset so tweeners added to children since are included.
		tweeners = transform.GetComponentsInChildren<UITweener> ();
		float waitseconds = 0;
		// from.y and to.y get the same value, so the label keeps a fixed height for the chosen
		// side.
		tweenLabel.from.y = tweenLabel.to.y = selfSide ? labelPositionPlayer : labelPositionOpponenet;
		tweenBg.to.y = selfSide ? bgPositionPlayer : bgPositionOpponenet;
		foreach (var item in tweeners) {
			item.PlayForward ();
			waitseconds = Math.Max (waitseconds, item.duration + item.delay);  
		}
		// Returns 0.6 seconds before the longest tween with its delay would end, so the caller can
		// carry on while the banner finishes.
		yield return new WaitForSeconds (waitseconds - 0.6f);
	}

	public void Reset()
	{
		tweeners = transform.GetComponentsInChildren<UITweener> ();
		foreach (var item in tweeners) {
			item.ResetToBeginning ();
		}
	}
}
