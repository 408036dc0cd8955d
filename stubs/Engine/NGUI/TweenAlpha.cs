// Stand-in for NGUI's TweenAlpha (the UI kit is not here), written from this project's calls.

/// <summary>Fades the UIWidget or UIPanel on the same object.</summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void OnUpdate(float factor)
    {
        UIRect rect = GetComponent<UIRect>();
        if (rect != null)
            rect.alpha = from + (to - from) * factor;
    }
}
