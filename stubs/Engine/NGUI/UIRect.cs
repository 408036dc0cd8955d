// Stand-in for NGUI's UIRect (the UI kit is not here), written from this project's calls.
using UnityEngine;

/// <summary>What a TweenAlpha fades: a widget or a panel.</summary>
public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }
}
