/*
 * Slides and fades an element in together with Play, and plays both tweens backward with
 * PlayReverse.
 */
using UnityEngine;
using WorkingHero.Helper;

public class BattleUIHelper : WorkingHero.Helper.Helper
{
	public TweenPosition playPos;
	public TweenAlpha playAlpha;

	public void Play()
	{
		playPos.PlayForward ();
		playAlpha.PlayForward ();
	}

	public void PlayReverse()
	{
		playPos.PlayReverse ();
		playAlpha.PlayReverse ();
	}
}
