/*
 * Coroutine that plays every tweener forward and waits for the longest duration plus delay among
 * them. It then runs the optional onprocessing callback and starts all tweeners in reverse without
 * waiting for them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WorkingHero.Helper;

public class BattleRoundHelper : WorkingHero.Helper.Helper
{
	public UITweener[] plays;

	public IEnumerator Play(Action onprocessing)
	{
		float waitseconds = 0;
		foreach (var item in plays) {
			item.PlayForward ();
			waitseconds = Math.Max (waitseconds, item.duration + item.delay);
		}
		yield return new WaitForSeconds (waitseconds);
		if (onprocessing != null) {
			onprocessing ();
		}
		foreach (var item in plays) {
			item.PlayReverse ();
		}
	}
}
