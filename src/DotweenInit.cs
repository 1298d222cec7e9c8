/*
 * Initializes DOTween once on Awake from the release settings asset: safe mode, log level, tween
 * and sequence capacity and the editor report. It also sets defaults so finished tweens are killed
 * and new tweens wait for an explicit Play.
 */
using DG.Tweening;
using UnityEngine;

public class DotweenInit : MonoBehaviour
{
    [Tooltip("Dotween initialization settings for editor and development builds")]
    public DotweenSettings developmentSettings;

    [Tooltip("Dotween initialization settings for release builds")]
    public DotweenSettings releaseSettings;

    private void Awake()
    {
        var settings = releaseSettings;

        // The first argument false leaves tween recycling off by default.
        IDOTweenInit dotWeenInit = DOTween.Init(false, settings.useSafeMode, settings.logBehaviour);
        dotWeenInit.SetCapacity(settings.tweensCapacity, settings.sequencesCapacity);
        DOTween.showUnityEditorReport = settings.showEditorReport;
        DOTween.defaultAutoKill = true;
        // With AutoPlay.None, every tween created elsewhere must call Play, as ProgressBarUI does.
        DOTween.defaultAutoPlay = AutoPlay.None;
    }
}
