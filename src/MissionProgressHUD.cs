/*
 * Animates a Slider toward a target value with DOTween and keeps its label and fill in step
 * through onValueChanged. The label shows the value either as a fraction of maxValue or as a
 * percentage, and the fill hides at 0. Awake looks for the Slider on the same object and the Text
 * in its children.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using FendaDex;

public class MissionProgressHUD : MonoBehaviour
{
    public float animationTime = 0.5f;
    public Ease easeType;
    public bool fraction = true;

    public Image onCompleteImg;

    private Slider _progressBar;
    private Text _progressText;

    private Sequence _barAnimation;

    /// <summary>
    /// A negative totalTime falls back to animationTime. Callback runs when the tween finishes,
    /// which is how MissionItem chains CheckMissionDone.
    /// </summary>
    public void UpdateProgress(float targetValue, Action Callback = null, float totalTime = -1)
    {
        _barAnimation = DOTween.Sequence();
        if (totalTime < 0)
        {
            totalTime = animationTime;
        }

        Tween sliderTween = DOTween.To((float value) =>
        {
            _progressBar.value = value;
        }, _progressBar.value, targetValue, totalTime).SetEase(easeType);

        _barAnimation.Insert(0, sliderTween);

        _barAnimation.OnComplete(() =>
        {
            if (Callback != null)
            {
                Callback();
            }
        });

        _barAnimation.Play();
    }

    private void UpdateProgressInternal(float value)
    {
        if (fraction)
        {
            // Fraction mode truncates the value, so 2.7 with a maxValue of 3 shows 2/3.
            _progressText.text = (int)value + "/" + _progressBar.maxValue;
        }
        else
        {
            _progressText.text = (int)value + "%";
        }

        if (value <= 0)
        {
            _progressBar.fillRect.gameObject.SetActive(false);
        }
        else
        {
            _progressBar.fillRect.gameObject.SetActive(true);

            if (_progressBar.value == _progressBar.maxValue && onCompleteImg != null)
            {
                onCompleteImg.enabled = true;
            }
        }
    }

    private void Awake()
    {
        _progressBar = GetComponent<Slider>();

        if(_progressBar == null)
        {
            FenleLix.LogError("MissionProgressionHUD: does not have progression Bar (Slider Component)");
        }

        _progressText = GetComponentInChildren<Text>();

        if (_progressText == null)
        {
            FenleLix.LogError("MissionProgressionHUD: does not have progression Text (Text Component)");
        }
    }

    private void Start()
    {
        // The label is drawn once for the starting value, since the listener fires only on later
        // changes.
        UpdateProgressInternal((int)_progressBar.value);

        _progressBar.onValueChanged.AddListener((float a) =>
        {
            UpdateProgressInternal(_progressBar.value);
        });
    }
}
