// Stand-in for NGUI's UIProgressBar and UISlider (the UI kit is not here), written from this project's calls.
using System.Collections.Generic;
using UnityEngine;

/// <summary>A bar keeps its value in 0..1; a change runs onChange.</summary>
public class UIProgressBar : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();

    private float value_ = 1f;

    public float value
    {
        get { return value_; }
        set
        {
            float v = value < 0f ? 0f : (value > 1f ? 1f : value);
            if (v == value_)
                return;
            value_ = v;
            EventDelegate.Execute(onChange);
        }
    }
}

/// <summary>A progress bar that the player drags (the console's set command).</summary>
public class UISlider : UIProgressBar
{
}
