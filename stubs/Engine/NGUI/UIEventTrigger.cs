// Stand-in for NGUI's UIEventTrigger (the UI kit is not here), written from this project's calls.
using System.Collections.Generic;
using UnityEngine;

public class UIEventTrigger : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();
}
