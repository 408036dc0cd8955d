// Stand-in for NGUI's UITable (the UI kit is not here), written from this project's calls.
using UnityEngine;

public class UITable : MonoBehaviour
{
    /// <summary>Lays the rows out; with nothing drawn the rows keep their order and nothing moves.</summary>
    public void Reposition()
    {
    }
}
