// Stand-in for NGUI's UITweener (the UI kit is not here), written from this project's calls.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A tween plays while it is enabled: after delay seconds of game time its factor moves towards 1
/// (forward) or 0 (reverse) at 1/duration per second, and each Update applies the value. At the
/// end it disables itself and runs onFinished. PlayForward/PlayReverse enable it and start the
/// delay again; the factor goes on from where it is.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;
    public float delay = 0f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    private const float Epsilon = 0.0001f;

    private float factor = 0f;
    private bool forward = true;
    private bool started = false;
    private float delayLeft = 0f;

    /// <summary>True while some enabled tween on an active object has not finished.</summary>
    public static bool AnyPlaying
    {
        get
        {
            foreach (GameObject root in Host.Roots)
            {
                if (!root.activeInHierarchy)
                    continue;
                foreach (UITweener tween in root.GetComponentsInChildren<UITweener>())
                {
                    if (tween.enabled && tween.gameObject.activeInHierarchy)
                        return true;
                }
            }
            return false;
        }
    }

    public void PlayForward()
    {
        Play(true);
    }

    public void PlayReverse()
    {
        Play(false);
    }

    public void Play(bool forward)
    {
        this.forward = forward;
        started = false;
        enabled = true;
    }

    /// <summary>Puts the tween at the start of its current direction, without playing it.</summary>
    public void ResetToBeginning()
    {
        started = false;
        factor = forward ? 0f : 1f;
        OnUpdate(factor);
    }

    protected void Update()
    {
        float dt = Time.deltaTime;
        if (!started)
        {
            started = true;
            delayLeft = delay;
        }
        if (delayLeft > 0f)
        {
            delayLeft -= dt;
            if (delayLeft > Epsilon)
                return;
            dt = Mathf.Max(0f, -delayLeft);
            delayLeft = 0f;
        }
        float step = duration > 0f ? dt / duration : 1f;
        factor = forward ? factor + step : factor - step;
        // Sums of frame times can fall a hair short of the end; that counts as arrived.
        bool done = forward ? factor >= 1f - Epsilon : factor <= Epsilon;
        if (done)
            factor = forward ? 1f : 0f;
        OnUpdate(factor);
        if (done)
        {
            started = false;
            enabled = false;
            EventDelegate.Execute(onFinished);
        }
    }

    /// <summary>Applies the value at this factor (0 is from, 1 is to).</summary>
    protected abstract void OnUpdate(float factor);
}
