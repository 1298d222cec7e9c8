/*
 * Forwards an animation's FinishAnimation call to the OnAnimationFinished callback, skipping it
 * when unset.
 */
using System;
using UnityEngine;

public class BgFadeOutAnimationController : MonoBehaviour
{
    public Action OnAnimationFinished;

    public void FinishAnimation()
    {
        if (OnAnimationFinished != null)
        {
            OnAnimationFinished();
        }
    }
}
