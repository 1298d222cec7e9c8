/*
 * Drives a Slider and a percentage Text. Raising Progress tweens the bar linearly from the
 * slider's current value over ProgressAnimationDuration. Lowering it, or setting the same value,
 * sets the bar at once. When a rising tween ends at 1 or more, OnComplete is called. Visibility
 * fades the CanvasGroup alpha over half a second. Each tween is started with Play, because tweens
 * do not auto-play.
 */
using System;
using DG.Tweening;
using I2.Loc;
using FendaDex;
using UnityEngine;
using UnityEngine.UI;

namespace Valroren.Utils
{
    [RequireComponent(typeof(Slider))]
    [RequireComponent(typeof(CanvasGroup))]
    public class ProgressBarUI : MonoBehaviour
    {
        public Action OnComplete;
        public Text PercentageUIText;
        public Localize LoadingProgressLabel;

        public float ProgressAnimationDuration = 1.0f;

        private Slider sliderComponent;
        private Tween progressTween;
        private float progressValue;
        private CanvasGroup canvasGroup;
        private Tweener actualTween;

        public float Progress
        {
            get => progressValue;
            set
            {
                var oldValue = progressValue;
                progressValue = value;
                // Only an increase animates; an equal or smaller value takes the immediate branch.
                if (value > oldValue)
                {
                    AnimateProgressBar();
                }
                else
                {
                    UpdateBarProgress(progressValue);
                }
            }
        }

        public bool Visibility
        {
            set => AnimateVisibility(value);
        }
        public void ResetProgressBar()
        {
            // Only the slider is zeroed. progressValue and the text keep their old values, so the
            // next Progress set is compared against the old value.
            sliderComponent.value = 0;
        }

        private void AnimateVisibility(bool visibility)
        {
            // Stops a running fade so two fades don't fight over alpha. The new fade starts from
            // whatever alpha is current.
            if (actualTween != null && actualTween.IsPlaying())
            {
                actualTween.Kill();
            }
            
            float start = canvasGroup.alpha;
            // true fades to 1 and false fades to 0.
            float end = !visibility ? 0 : 1;
            actualTween = DOVirtual.Float(start, end, .5f, alpha => { canvasGroup.alpha = alpha; });
            actualTween.Play();
        }
        
        private void AnimateProgressBar()
        {
            float start = sliderComponent.value;
            // Kills the previous tween so the new one starts from the slider's current partial
            // value; a killed tween does not run its OnComplete.
            if (progressTween != null)
            {
                progressTween.Kill();
            }
            
            progressTween = DOVirtual.Float(start, Progress, ProgressAnimationDuration, UpdateBarProgress);
            progressTween.SetEase(Ease.Linear);
            progressTween.OnComplete(() => 
            {
                // Fires only when this tween ends with progress at 1 or above, e.g. after setting
                // 1.0, but not after setting 0.8.
                if (progressValue >= 1.0f && OnComplete != null)
                {
                    OnComplete();
                }
            });
            progressTween.Play();
        }

        private void UpdateBarProgress(float progress)
        {
            sliderComponent.value = progress;
            // The 0% format multiplies by 100 and rounds, so 0.456 shows as 46%.
            PercentageUIText.text = String.Format("{0:0%}", progress);
        }

        private void Awake()
        {
            sliderComponent = GetComponent<Slider>();
            if (sliderComponent == null)
            {
                FenleLix.LogError("SliderComponent is null");
            }
            canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                FenleLix.LogError("canvasGroup is null");
            }
        }
    }
}
