/*
 * Follows a single touch or left mouse press from start to release. TPInteractionLib hands out an
 * Interaction for the first touch only while none is being watched. MonitorTouch sets that shared
 * flag and runs a coroutine that updates the position and calls moved each step. On release it
 * calls ended and clears the flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FendaDex
{

public class Interaction
{
    public delegate void InteractionCallback(Interaction interaction);
    public Vector2 position {get; private set;}
    public Vector2 initialPosition {get; private set;}
    public float distance;
    public InteractionType type;
    public Touch touch;
    private float _duration;
    public float duration { get { return _duration; } }
    float tapThreshold = 0.01f;

    /// <summary>
    /// A tap is an end point less than 1% of the screen width and height away from the start; on a
    /// 1000-pixel-wide screen, horizontal movement must stay under 10 pixels.
    /// </summary>
    public bool tap {
        get {
            float xDiff = Mathf.Abs((position - initialPosition).x);
            float yDiff = Mathf.Abs((position - initialPosition).y);
            float xPercentual = xDiff / Screen.width;
            float yPercentual = yDiff / Screen.height;
            return (xPercentual < tapThreshold && yPercentual < tapThreshold);
        }
    }

    public Interaction(Vector2 position_, InteractionType type_, Touch touch_)
    {
        this.position = position_;
        this.type = type_;
        this.touch = touch_;
        _duration = 0;
    }

    public void MonitorTouch(MonoBehaviour mb, InteractionCallback moved, InteractionCallback ended)
    {
        TPInteractionLib.singleInteractionInCourse = true;
        mb.StartCoroutine(WatchInteraction(moved,ended));
    }

    private IEnumerator WatchInteraction(InteractionCallback moved, InteractionCallback ended)
    {
        if(type.Equals(InteractionType.touch))
        {
            initialPosition = Input.GetTouch(0).position;
            while(Input.touchCount > 0)
            {
                position = Input.GetTouch(0).position;
                moved(this);
                // Duration grows by Time.deltaTime after each wait, so it approximates how long
                // the press lasted.
                yield return new WaitForSeconds(Time.deltaTime);
                _duration += Time.deltaTime;
            }
            ended(this);
            TPInteractionLib.singleInteractionInCourse = false;
        }
        if(type.Equals(InteractionType.click))
        {
            initialPosition = Input.mousePosition;
            while(Input.GetKey(KeyCode.Mouse0))
            {
                position = Input.mousePosition;
                moved(this);
                yield return new WaitForSeconds(Time.deltaTime);
                _duration += Time.deltaTime;
            }
            // The click branch clears the flag before calling ended, so a new interaction can
            // start from inside ended; the touch branch clears it afterwards.
            TPInteractionLib.singleInteractionInCourse = false;
            ended(this);
        }
    }
}

public static class TPInteractionLib
{
    public static bool singleInteractionInCourse = false;

    public static Interaction GetSingleTouchInteraction()
    {
        // Returns null when there is no touch or an interaction is already being watched. The flag
        // is only set once MonitorTouch is called.
        Interaction interaction = null;
        if(Input.touchCount>0 && !singleInteractionInCourse)
        {
            Touch finger = Input.GetTouch(0);
            interaction = new Interaction(finger.position, InteractionType.touch, finger);
        }
        return interaction;
    }
}

}
