// Stand-in for NGUI's UISpriteAnimation (the UI kit is not here), written from this project's calls.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// While enabled and playing, shows in turn (looping) the sprites of the UISprite's atlas whose
/// names start with namePrefix, framesPerSecond a second. With no such sprite nothing changes.
/// </summary>
public class UISpriteAnimation : MonoBehaviour
{
    public float framesPerSecond = 30f;

    private string namePrefix_ = "";
    private bool playing = true;
    private int frame = 0;
    private float time = 0f;

    public string namePrefix
    {
        get { return namePrefix_; }
        set
        {
            if (namePrefix_ == value)
                return;
            namePrefix_ = value;
            frame = 0;
            time = 0f;
        }
    }

    public void Play()
    {
        playing = true;
    }

    /// <summary>Back to the first frame, shown at once.</summary>
    public void ResetToBeginning()
    {
        playing = true;
        frame = 0;
        time = 0f;
        Show();
    }

    protected void Update()
    {
        if (!playing || framesPerSecond <= 0f)
            return;
        time += Time.deltaTime;
        while (time >= 1f / framesPerSecond)
        {
            time -= 1f / framesPerSecond;
            frame++;
        }
        Show();
    }

    private void Show()
    {
        UISprite sprite = GetComponent<UISprite>();
        if (sprite == null || sprite.atlas == null || string.IsNullOrEmpty(namePrefix_))
            return;
        List<string> names = new List<string>();
        foreach (UISpriteData data in sprite.atlas.spriteList)
        {
            if (data != null && data.name != null && data.name.StartsWith(namePrefix_))
                names.Add(data.name);
        }
        if (names.Count == 0)
            return;
        names.Sort(System.StringComparer.Ordinal);
        sprite.spriteName = names[frame % names.Count];
    }
}
