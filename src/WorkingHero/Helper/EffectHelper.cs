/*
 * Colours and animates a stat change. PlayEffect picks increased, normal or decreased from the
 * sign of its argument, which turns the sprite and text green, yellow or red when they are set. It
 * plays every tweener in effects and schedules a coroutine that rewinds them and iconEffects after
 * the longest duration. SetIconSprite swaps the last character of the icon's sprite name for a
 * number. If that changes the name, it plays iconEffects, optionally shows a notice, and switches
 * the sprite halfway through.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using WorkingHero.Data;
using System.Linq;
using WorkingHero.Helper;
using WorkingHero.Controller;

namespace WorkingHero.Helper
{
	public class EffectHelper : Helper
	{

		public enum States
		{
			increased,
			decreased,
			normal
		}

		public UISprite effectSprite;
		public UISprite iconSprite;
		public UILabel text;
		public UITweener[] effects;
		public UITweener iconEffects;
		private int effectPointer;

		public string[] changeSpriteStr;
		public Vector2[] SpriteRange;

		private States state_;
		public States state
		{
			set
			{
				state_ = value;
				UpdateStates (value);
			}
			get
			{
				return state_;
			}
		}

		public void SetPointer (int val)
		{
			effectPointer += val;
		}
		public void SetStates (States s)
		{
			state = s;
		}
		/// <summary>
		/// Returns true only when the new name differs and the swap was started, and false with no
		/// icon or an unchanged name.
		/// </summary>
		public bool SetIconSprite (int val, Notice notice = null)
		{
			if (iconSprite != null) {
				// Replaces only the final character: "icon2" with val 3 gives "icon3". A val of 10
				// or more puts two digits in its place, and an empty name makes Remove throw.
				string newSpriteName = iconSprite.spriteName.Remove(iconSprite.spriteName.Length-1) + val.ToString();
				if (iconSprite.spriteName != newSpriteName) {
					StartCoroutine (PlayChangeSpriteEffect (newSpriteName, notice));
					return true;
				}
			}
			return false;
		}
		IEnumerator PlayChangeSpriteEffect (string newName, Notice notice = null)
		{
			iconEffects.ResetToBeginning ();
			iconEffects.PlayForward ();
			if (notice != null) {
				gameController.noticeHelper.StartNotice (notice);
			}
			// The name switches at the midpoint of the icon tween.
			yield return new WaitForSeconds (iconEffects.duration / 2);
			iconSprite.spriteName = newName;
		}
		void UpdateStates (States s)
		{
			switch (s) {
			case States.increased:
				if (effectSprite != null) {
					effectSprite.color = new Color (0, 1, 0);	
				}
				if (text != null) {
					text.color = new Color (0, 1, 0);
				}
				break;
			case States.decreased:
				if (effectSprite != null) {
					effectSprite.color = new Color (1, 0, 0);
				}
				if (text != null) {
					text.color = new Color (1, 0, 0);
				}
				break;
			case States.normal:
				if (effectSprite != null) {
					effectSprite.color = new Color (1, 1, 0);
				}
				if (text != null) {
					text.color = new Color (1, 1, 0);
				}
				break;
			}
		}

		/// <summary>
		/// The parameter hides the effectPointer field, so the sign comes only from the argument.
		/// With an empty effects array, no reset coroutine starts and 0 is returned.
		/// </summary>
		public float PlayEffect(int effectPointer = 0)
		{
			float seconds = 0;
			SetStates (effectPointer > 0 ? States.increased : (effectPointer == 0 ? States.normal : States.decreased));
			for (int i = 0; i < effects.Length; i++)
			{
				// The wait takes the longest duration and leaves out delays.
				seconds = Math.Max (effects [i].duration, seconds);
				effects [i].PlayForward ();
				// The reset coroutine starts once, after every duration has been compared.
				if (i == effects.Length - 1) {
					StartCoroutine (resetTween (seconds));
				}
			}
			return seconds;
		}

		IEnumerator resetTween(float seconds)
		{
			yield return new WaitForSeconds (seconds);
			for (int i = 0; i < effects.Length; i++) {
				effects [i].ResetToBeginning ();
			}
			if (iconEffects != null) {
				iconEffects.ResetToBeginning ();
			}
		}
	}

}
