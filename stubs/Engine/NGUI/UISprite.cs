// Stand-in for NGUI's UISprite (the UI kit is not here), written from this project's calls.

public class UISprite : UIWidget
{
    public UIAtlas atlas;
    public string spriteName = "";
    public float fillAmount = 1f;
}
