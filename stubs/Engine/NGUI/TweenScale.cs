// Stand-in for NGUI's TweenScale (the UI kit is not here), written from this project's calls.
using UnityEngine;

/// <summary>Scales the object (local scale).</summary>
public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float factor)
    {
        transform.localScale = from + (to - from) * factor;
    }
}
