// Stand-in for NGUI's UIButton (the UI kit is not here), written from this project's calls.
using System.Collections.Generic;
using UnityEngine;

/// <summary>A tap runs onClick (the console's click does EventDelegate.Execute(onClick)).</summary>
public class UIButton : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();
}
