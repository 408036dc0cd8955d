// Stand-in for NGUI's TweenColor (the UI kit is not here), written from this project's calls.
using UnityEngine;

/// <summary>Tints the UIWidget on the same object.</summary>
public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    protected override void OnUpdate(float factor)
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null)
            widget.color = new Color(from.r + (to.r - from.r) * factor, from.g + (to.g - from.g) * factor,
                from.b + (to.b - from.b) * factor, from.a + (to.a - from.a) * factor);
    }
}
