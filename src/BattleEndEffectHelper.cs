using System;
using UnityEngine;
using WorkingHero.Helper;

public class BattleEndEffectHelper : WorkingHero.Helper.Helper
{
	public UITweener[] plays;

	/// <summary>
	/// Play this instance and return duration of animation.
	/// </summary>
	/// <returns>The longest duration in seconds.</returns>
	public float Play()
	{
		float seconds = 0.0f;
		foreach (var item in plays) {
			item.ResetToBeginning ();
			item.PlayForward ();
			seconds = Math.Max (item.duration + item.delay, seconds);
		}
		return seconds;
	}

	public void PlayReverse()
	{
	}
}
