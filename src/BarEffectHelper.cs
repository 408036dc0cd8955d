/*
 * Animates a signed change on a bar. SetPointer adds to a running total, and Play copies that
 * total into targetValue, colours both labels green for zero or more and red below zero, then
 * calls Repeat. Repeat schedules Delay every interval seconds. Each tick adds increase to
 * currentValue and refreshes the slider and the bar text's LabelHelper until t passes time. Then
 * the repeat cancels itself and the normal state sets white. effectPointer only ever grows by
 * SetPointer, so later Play calls reuse the accumulated total.
 */
using UnityEngine;
using WorkingHero.Helper;

public class BarEffectHelper : WorkingHero.Helper.Helper
{
	public enum States
	{
		increased,
		decreased,
		normal
	}

	public UILabel barText;
	public UILabel LabelText;
	private float targetValue;
	private float interval = 0.1f;
	private float time = 2.0f;
	private double currentValue;
	private int effectPointer;
	private double increase;
	private float t;
	public SliderHelper slider;

	private States state_;
	public States state
	{
		set
		{
			state_ = value;
			UpdateStates(value);
		}
		get
		{
			return state_;
		}
	}

	public void SetStates(States s)
	{
		state = s;
	}

	/// <summary>
	/// Setting the state runs this. Increased and decreased force the sign of targetValue so the
	/// per-tick step moves the bar up or down, and normal also rewinds the counters for the next
	/// run.
	/// </summary>
	void UpdateStates(States s)
	{
		switch (s) {
		case States.increased:
			targetValue = Mathf.Abs (targetValue);
			barText.color = new Color (0, 1, 0);
			LabelText.color = new Color (0, 1, 0);
			break;
		case States.decreased:
			targetValue = -Mathf.Abs (targetValue);
			barText.color = new Color (1, 0, 0);
			LabelText.color = new Color (1, 0, 0);
			break;
		case States.normal:
			barText.color = new Color (1, 1, 1);
			LabelText.color = new Color (1, 1, 1);
			t = 0;
			currentValue = 0;
			break;
		}

	}

	public void SetPointer(int val)
	{
		effectPointer += val;
	}

	public void Play()
	{
		targetValue = effectPointer;
		// Zero counts as an increase, so a zero total still turns the labels green before the run.
		if (effectPointer >= 0) {
			SetStates (States.increased);
		} else if (effectPointer < 0) {
			SetStates (States.decreased);
		}
		Repeat ();
	}

	/// <summary>
	/// Spreads targetValue over time in steps of interval. With targetValue 10, time 2 and interval
	/// 0.1, increase is 10 / 2 * 0.1 = 0.5, added on roughly 20 ticks starting at once.
	/// </summary>
	public void Repeat()
	{ 
		// flatten the interval
		increase = ((double)targetValue) / ((double)time) * ((double)interval);
		InvokeRepeating ("Delay", 0, interval);
	}
	void Delay()
	{
		// The normal state sets t and currentValue back to zero, so the next Play starts counting
		// from zero.
		t += interval;
		// Ticks continue while t is at most time, and the first tick past it cancels the repeat
		// and switches to normal.
		if (t <= time) {
			currentValue += increase;
			slider.Refresh ();
			barText.GetComponent<WorkingHero.Helper.LabelHelper> ().Refresh ();
		} else {
			CancelInvoke ("Delay");
			SetStates (States.normal);
		}
	}
}
