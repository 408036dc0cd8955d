/*
 * Drives a highlight frame around an incident trigger. Init resets the color and alpha tweens.
 * OnSelectedIncident fades the frame in toward blue and stores the incident and its callback.
 * OnClick picks a color from the incident's "neutraility" value, opens the incident through the
 * game controller, and starts two timed steps with Invoke. After the color tween's duration the
 * frame fades out over 0.9 seconds, and after that fade the whole object is deactivated.
 * OnSelectedIncident must run before OnClick, because the click reads selectedIncident.
 */
using UnityEngine;
using System;
using WorkingHero.Data;
using WorkingHero.Helper;

public class PopupTriggerIncidentHelper : Helper
{
    public GameObject Frame;
    public GameObject FrameObject;
    public Incident selectedIncident;
    public Action action;
    public Color blue;

    public void Init(Action callback = null)
    {
        base.Init();
        FrameObject.SetActive(true);
        gameObject.SetActive(true);
        Frame.GetComponent<TweenColor>().ResetToBeginning();
        // The alpha tween is disabled and rewound so it waits as a 0-to-1 fade of 0.2 seconds
        // until OnSelectedIncident plays it. DisableFrameEffect rewrites these values into a
        // fade-out, so each Init has to restore them.
        Frame.GetComponent<TweenAlpha>().enabled = false;
        Frame.GetComponent<TweenAlpha>().ResetToBeginning();
        Frame.GetComponent<TweenAlpha>().from = 0f;
        Frame.GetComponent<TweenAlpha>().to = 1f;
        Frame.GetComponent<TweenAlpha>().duration = 0.2f;

        Refresh();
    }

    public void OnSelectedIncident(Incident selectedIncident, Action action)
    {
        Frame.GetComponent<TweenColor>().to = blue;
        Frame.GetComponent<TweenColor>().PlayForward();
        Frame.GetComponent<TweenAlpha>().PlayForward();
        this.selectedIncident = selectedIncident;
        this.action = action;
    }

    public void OnClick()
    {
        ChangeColorByNature();
    }
    private void ChangeColorByNature()
    {
        // A value matching none of the cases leaves the color target as set before, which is blue
        // after OnSelectedIncident. The switch only sets the target and does not play the tween.
        switch (selectedIncident.Get<string>("neutraility"))
        {
            case "general":
                Frame.GetComponent<TweenColor>().to = Color.yellow;
                break;
            case "neutral":
                Frame.GetComponent<TweenColor>().to = Color.green;
                break;
            case "negaive":
                Frame.GetComponent<TweenColor>().to = Color.red;
                break;
        }
        FrameObject.SetActive(false);
        this.gameController.OpenIncident(selectedIncident, action);
        // Invoke looks the method up by its name string, so renaming DisableFrameEffect breaks
        // this call without a compile error.
        Invoke("DisableFrameEffect", Frame.GetComponent<TweenColor>().duration);
    }

    public void DisableFrameEffect()
    {
        Frame.GetComponent<TweenColor>().enabled = false;

        Frame.GetComponent<TweenAlpha>().ResetToBeginning();
        Frame.GetComponent<TweenAlpha>().from = 1f;
        Frame.GetComponent<TweenAlpha>().to = 0f;
        Frame.GetComponent<TweenAlpha>().duration = 0.9f;
        Frame.GetComponent<TweenAlpha>().PlayForward();

        // The fade-out's own duration sets the delay, so the object is hidden only once the fade
        // has ended.
        Invoke("DisableFrameObject", Frame.GetComponent<TweenAlpha>().duration);
    }
    private void DisableFrameObject()
    {
        // This deactivates the whole helper object, not just FrameObject; Init reactivates both.
        gameObject.SetActive(false);
    }
}
