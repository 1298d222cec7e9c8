/*
 * Runs a HUD button for a timed bundle offer. SetupBundle sets the icon from a Resources theme
 * list keyed by bundle ID, shows the time left and, once per offer, starts a looping wiggle.
 * Manager ticks drive UpdateTimer, which either rewrites the countdown or, at zero, refreshes the
 * HUD and stops the wiggle. The manager's stop event clears the once-per-offer flag so a later
 * offer can start the wiggle again.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Valroren.ScreenFlow;
using ModularBundle;
using Valroren.HUD;
using FendaDex;
using System;
using Valroren;
using Valroren.CityBuilding.ScreenFlow;
using FendaDex.Analytics;

namespace CityBuilding
{
    public class ModularBundleButton : MonoBehaviour
    {
        public Text bundleTimer;
        public Image bundleImage;

        public Vector3 punchScale;
        public float duration;
        public int vibrato;
        public float elasticity;
        public float animationInterval;

        private ModularBundleConfig _modularBundleConfig;
        private Sequence _animationSequence;
        /// <summary>
        /// Makes repeated SetupBundle calls start the wiggle and add the tick listener only once
        /// per offer; StopTimerUpdate clears it.
        /// </summary>
        private bool hasBundleStarted;


        public void SetupBundle(ModularBundleConfig modularBundleConfig)
        {
            var bundleThemes = Resources.Load<BundleThemesList>(Utils.MergePath("Bundles", "bundleThemesList"));
            if (bundleThemes == null)
            {
                FenleLix.LogError("ModularBundlePopup: bundle theme list is null!");
            }

            BundleThemeConfig themeConfig;
            if (bundleThemes.themes.TryGetValue(modularBundleConfig.bundleID, out themeConfig))
            {
                bundleImage.sprite = themeConfig.buttonIcon;
            }
            else if (themeConfig == null)
            {
                FenleLix.LogError("ModularBundlePopup: bundle theme is null!");
            }

            UpdateTimer(ModularBundleManager.instance.GetTimeSpanForCurrentOffer());

            if (ModularBundleManager.instance.GetActiveOffer() != null && !hasBundleStarted)
            {
                hasBundleStarted = true;
                Animate();
                ModularBundleManager.instance.AddTickListener(UpdateTimer);
            }
        }

        private void HideButton()
        {
            HUDController.instance.ForceUpdateHUD();
            StopAnimation();
        }

        private void UpdateTimer(TimeSpan span)
        {
            // Zero or less means the offer has run out, so the HUD is refreshed and the wiggle
            // stopped instead of writing a countdown.
            if (span.Ticks > 0)
            {
                bundleTimer.text = TimerFormater.FormatTimer(span, "dynamicDelimiter");
            }
            else
            {
                HideButton();
            }
        }

        private void Animate()
        {
            // The sequence is built once; later calls replay the kept instance that StopAnimation
            // left paused and rewound.
            if (_animationSequence != null)
            {
                _animationSequence.Play();
                return;
            }

            _animationSequence = DOTween.Sequence();

            // Unscaled time keeps the wiggle playing while Time.timeScale is zero. With auto-kill
            // and recycling off, the paused instance survives so it can be replayed.
            _animationSequence.SetUpdate(true);
            _animationSequence.SetAutoKill(false);
            _animationSequence.SetRecyclable(false);

            // Loops forever: each cycle idles for duration plus animationInterval, then punches
            // for duration, so duration 0.5 and interval 2 give a 3 s cycle.
            _animationSequence.SetLoops(-1);
            _animationSequence.AppendInterval(duration + animationInterval);
            var punchRotationTween = transform.DOPunchRotation(punchScale, duration, vibrato, elasticity);
            _animationSequence.Append(punchRotationTween);
            _animationSequence.OnComplete(() =>
            { 
                if(ModularBundleManager.instance.GetActiveOffer() == null)
                {
                    StopAnimation();
                }
            });

            _animationSequence.Play();
        }

        private void StopAnimation()
        {
            if (_animationSequence != null)
            {
                _animationSequence.Pause();
                _animationSequence.Rewind();
            }
        }

        /// <summary>
        /// Handles the manager's stop event whatever the transaction result, and drops the tick
        /// listener so the countdown stops.
        /// </summary>
        private void StopTimerUpdate(bool transactionSucceeded)
        {
            hasBundleStarted = false;
            HideButton();
            ModularBundleManager.instance.RemoveTickListener(UpdateTimer);
        }

        private void Awake()
        {
            ModularBundleManager.instance.AddTickListener(UpdateTimer);
            ModularBundleManager.instance.OnBundleStop += StopTimerUpdate;
        }

        private void Start()
        {
            // Needs a Button on the same GameObject.
            Button button = GetComponent<Button>();
            button.onClick.AddListener(() =>
            {
                MapScreenFlowController.Instance.ShowModularBundle(true);
            });
        }

        private void OnDestroy()
        {
            StopAnimation();
            ModularBundleManager.instance.OnBundleStop -= StopTimerUpdate;
            ModularBundleManager.instance.RemoveTickListener(UpdateTimer);
        }
    }
}
