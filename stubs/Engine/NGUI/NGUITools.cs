// Stand-in for NGUI's NGUITools (the UI kit is not here), written from this project's calls.
using UnityEngine;

public static class NGUITools
{
    /// <summary>
    /// Copies the prefab's whole tree and puts the copy under parent with the prefab's local
    /// position, rotation and scale. The copy is as active as the prefab itself.
    /// </summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab);
        if (parent != null)
            go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>Destroys every child at once, so sibling indexes restart from 0.</summary>
    public static void DestroyChildren(Transform t)
    {
        while (t.childCount > 0)
            Object.Destroy(t.GetChild(0).gameObject);
    }
}
