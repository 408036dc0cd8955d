// Stand-in for NGUI's UIPanel (the UI kit is not here), written from this project's calls.

public class UIPanel : UIRect
{
    private float alpha_ = 1f;

    public override float alpha
    {
        get { return alpha_; }
        set { alpha_ = value < 0f ? 0f : (value > 1f ? 1f : value); }
    }
}
