/*
 * Loading screen that drives a child SimpleInOutAnimation, found on Awake. Show runs the base
 * show, then starts the show animation. Hide waits to run the base hide until the hide animation
 * reports it has finished.
 */
using DG.Tweening;
using UnityEngine;
using FendaDex;

[RequireComponent(typeof(LoadingScreen))]
public class LoadingScreen : LoadingScreenBase
{
    private SimpleInOutAnimation _inOutAnimation;

    public override void Show()
    {
        base.Show();
        _inOutAnimation.Show(0, false);
    }

    public override void Hide()
    {
        _inOutAnimation.OnFinishedHide += base.Hide;
        _inOutAnimation.Hide(0, true);
    }

    private void Init()
    {
        DOTween.Validate();
        _inOutAnimation = GetComponentInChildren<SimpleInOutAnimation>();
    }

    void Awake()
    {
        Init();
    }
}
