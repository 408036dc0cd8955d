// Stand-in for NGUI's UIAtlas and UISpriteData (the UI kit is not here), written from this project's calls.
using System.Collections.Generic;
using UnityEngine;

/// <summary>One sprite of an atlas; only its name is kept.</summary>
public class UISpriteData
{
    public string name;
}

/// <summary>An atlas is its list of sprite names.</summary>
public class UIAtlas : MonoBehaviour
{
    public List<UISpriteData> spriteList = new List<UISpriteData>();

    /// <summary>The sprite of that name, or null when the atlas has none.</summary>
    public UISpriteData GetSprite(string name)
    {
        foreach (UISpriteData sprite in spriteList)
        {
            if (sprite != null && sprite.name == name)
                return sprite;
        }
        return null;
    }
}
