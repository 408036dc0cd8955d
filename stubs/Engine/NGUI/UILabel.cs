// Stand-in for NGUI's UILabel (the UI kit is not here), written from this project's calls.

public class UILabel : UIWidget
{
    public string text = "";
}
