// Stand-in for NGUI's TweenFill (the UI kit is not here), written from this project's calls.

/// <summary>Fills the UISprite on the same object.</summary>
public class TweenFill : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void OnUpdate(float factor)
    {
        UISprite sprite = GetComponent<UISprite>();
        if (sprite != null)
            sprite.fillAmount = from + (to - from) * factor;
    }
}
