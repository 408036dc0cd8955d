// Stand-in for NGUI's UIWidget (the UI kit is not here), written from this project's calls.
using UnityEngine;

/// <summary>A widget keeps its colour and size; nothing is drawn.</summary>
public class UIWidget : UIRect
{
    public Color color = Color.white;
    public int width = 100;
    public int height = 100;

    /// <summary>The colour's alpha.</summary>
    public override float alpha
    {
        get { return color.a; }
        set { Color c = color; c.a = value; color = c; }
    }
}
