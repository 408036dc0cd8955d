// Stand-in for NGUI's TweenRotation (the UI kit is not here), written from this project's calls.
using UnityEngine;

/// <summary>Turns the object: from and to are local Euler angles in degrees.</summary>
public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor)
    {
        transform.localRotation = Quaternion.Euler(from + (to - from) * factor);
    }
}
