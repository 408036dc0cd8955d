// Stand-in for NGUI's TweenPosition (the UI kit is not here), written from this project's calls.
using UnityEngine;

/// <summary>Moves the object's local position.</summary>
public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor)
    {
        transform.localPosition = from + (to - from) * factor;
    }
}
