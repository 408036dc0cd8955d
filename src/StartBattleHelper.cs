/*
 * Rewinds and plays every UITweener under this transform and returns the longest duration plus
 * delay among them, or 0 when there are none.
 */
using System;
using UnityEngine;

/// <summary>
/// Start battle helper.
/// </summary>
public class StartBattleHelper : MonoBehaviour
{
    public UITweener[] tweeners;

    [ContextMenu("Play")]
    public float Play()
    {
        Reset();
        tweeners = this.transform.GetComponentsInChildren<UITweener>();
        var ret = 0.0f;
        foreach (var t in tweeners)
        {
            t.PlayForward();
            // For example, tweens of 0.5 with delay 0.2 and of 1.0 with no delay return 1.0.
            ret = Math.Max(ret, t.duration + t.delay);
        }
        return ret;
    }

    public void Reset()
    {
        tweeners = this.transform.GetComponentsInChildren<UITweener>();
        foreach (var t in tweeners)
            t.ResetToBeginning();
    }
}
