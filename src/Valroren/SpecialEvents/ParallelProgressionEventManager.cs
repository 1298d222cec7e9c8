/*
 * Runs the lifecycle of one parallel-progression event. The constructor reads the event config
 * from the bundle and, if persistence shows the event already started, restarts the timeout timer.
 * `StartEvent` records the event and its stage count in persistence and starts that timer. Every
 * tick calls `CheckEventTimeout`, which raises `OnEventTimeout` once the remaining time reaches
 * zero. `LoadConfigs` registers the skin, audio, localization and HUD assets, and it must run
 * before `EnterEvent` because it sets the skin group that `EnterEvent` turns on. `EndEvent` stops
 * the timer, ends the event in persistence, unregisters everything through `UnloadConfigs`, and
 * then raises `OnEventEnd`.
 */
using Valroren.Analytics;
using Valroren.HUD;
using Valroren.ScreenFlow;
using Valroren.Skins;
using System;
using System.Collections.Generic;
using FendaDex;
using UnityEngine;

namespace Valroren.SpecialEvents
{
    public class ParallelProgressionEventManager
    {
        public Action OnEventTimeout = null;
        public Action OnEventEnd = null;
        public Action OnEventLost = null;

        private ParallelProgressionDLC _parallelProgressionDLC = null;
        private ParallelProgressionEvent _parallelProgressionConfig = null;

        private TPStopWatch eventTimer = null;
        /// <summary>
        /// Seconds between timeout checks, passed as the delay to `TPTimer.RunWithDelay` in
        /// `StartTimer`.
        /// </summary>
        private float tickSeconds = 1;

        /// <summary>
        /// Set only in `LoadConfigs`, so it stays null until that has run.
        /// </summary>
        private string eventSkinGroup = null;

        /// <summary>
        /// Set at the end of `LoadConfigs` and read only there, so the registrations run once per
        /// manager instance.
        /// </summary>
        private bool configsLoaded = false;

        public ParallelProgressionEventManager(AssetBundle assetBundle)
        {
            _parallelProgressionDLC = new ParallelProgressionDLC(assetBundle);
            _parallelProgressionConfig = _parallelProgressionDLC.GetEventConfig();

            // Persistence is initialized before its started flag is read for this config's id.
            ParallelProgressionPersistence.Init();

            if (ParallelProgressionPersistence.GetEventStarted(_parallelProgressionConfig.id))
            {
                FenleLix.Assert(_parallelProgressionConfig != null);
                StartTimer();
            }
        }

        public ParallelProgressionDLC dlc
        {
            get
            {
                return _parallelProgressionDLC;
            }
        }

        public ParallelProgressionEvent eventConfig
        {
            get
            {
                return _parallelProgressionConfig;
            }
        }

        /// <summary>
        /// Falls back to the loaded config when no event is given. Each reward is claimed in list
        /// order. Its amount, its type name and whether it is unlocked after the claim go into
        /// three index-aligned lists, so entry i of each list describes reward i. One analytics
        /// event then covers all of them.
        /// </summary>
        public void ClaimReward(ParallelProgressionEvent parallelProgressionEvent = null)
        {
            if(parallelProgressionEvent == null)
            {
                parallelProgressionEvent = _parallelProgressionConfig;
            }
            
            FenleLix.Assert(parallelProgressionEvent != null);

            var rewardAmounts = new List<float>();
            var rewardTypes = new List<string>();
            var rewardsUnlocked = new List<bool>();
            foreach (var reward in parallelProgressionEvent.rewards)
            {
                reward.ClaimReward();
                rewardAmounts.Add(reward.amount);
                rewardTypes.Add(reward.reward.ToString());
                rewardsUnlocked.Add(!reward.IsLocked());
            }

            var analytics = new SpecialEventRewardEvent(parallelProgressionEvent.id, rewardTypes, rewardAmounts, rewardsUnlocked);
            analytics.Submit();
        }

        public void StartEvent()
        {
            // The config is fetched from the bundle again instead of reusing the field.
            _parallelProgressionConfig = _parallelProgressionDLC.GetEventConfig();
            FenleLix.Assert(_parallelProgressionConfig != null);

            ParallelProgressionPersistence.SetCurrentEvent(_parallelProgressionConfig.id);
            // The stage total stored for the event is the number of stages in the bundle's
            // progression config.
            ParallelProgressionPersistence.SetEventStarted(_parallelProgressionConfig.id, _parallelProgressionDLC.GetEventProgressionConfig().stages.Count);
            StartTimer();
            SubmitEventStartedAnalytics();
        }

        public void EndEvent()
        {
            // The timer is stopped before the configs are unloaded, so later ticks do not read the
            // config after the bundle is released. `OnEventEnd` is raised only after the unload.
            FenleLix.Log($"ParallelProgressionEventManager: event {_parallelProgressionConfig.id} is over");
            StopTimer();

            ParallelProgressionPersistence.EndCurrentEvent();

            UnloadConfigs();

            OnEventEnd?.Invoke();
        }

        public void EnterEvent()
        {
            GameContextController.instance.SetCurrentContext(GameContext.EVENT_PARALLEL_PROGRESSION, true);

            // Persistence gets a chance to reset progression each time the player enters.
            ParallelProgressionPersistence.CheckResetParallelProgression();

            // The "HardLevel" skin group is turned off before the event's own group, saved by
            // `LoadConfigs`, is turned on.
            SkinManager.instance.DeactivateSkinGroup("HardLevel");
            SkinManager.instance.ActivateSkinGroup(eventSkinGroup);
        }

        public void ExitEvent()
        {
            // The skin group is read from the skin config again, not from `eventSkinGroup`.
            var skinConfig = dlc.GetSkinConfig();
            SkinManager.instance.DeactivateSkinGroup(skinConfig.skinGroup);
        }

        public void LostEvent()
        {
            // Only raises `OnEventLost`. `StageProgressAnimationController` subscribes to it so it
            // can play the cursor reset.
            OnEventLost?.Invoke();
        }

        public void LoadConfigs()
        {
            // A second call returns early, so nothing is registered twice.
            if (configsLoaded)
            {
                return;
            }

            LoadAudioConfigs();

            var skinConfig = dlc.GetSkinConfig();
            SkinManager.instance.LoadSkinConfig(skinConfig);
            eventSkinGroup = skinConfig.skinGroup;

            var languageSource = dlc.GetLanguageSource();
            I2.Loc.LocalizationManager.AddSource(languageSource);

            foreach (var hudElementConfig in dlc.GetHUDConfigs())
            {
                HUDController.instance.LoadConfig(hudElementConfig);
            }

            configsLoaded = true;
        }

        public void LoadAudioConfigs()
        {
            var audioConfig = dlc.GetAudioConfig();

            TPApp.Audio.AddCustomConfig(audioConfig);
        }

        public void UnloadConfigs()
        {
            // Each asset is fetched through `dlc` before `dlc.UnloadAll()` runs at the end. This
            // covers the four popup screen configs as well, which are removed from
            // `ScreenManager`.
            var skinConfig = dlc.GetSkinConfig();
            SkinManager.instance.DeactivateSkinGroup(skinConfig.skinGroup);
            SkinManager.instance.UnloadSkinConfig(skinConfig);

            TPApp.Audio.RemoveCustomConfig(dlc.GetAudioConfig());

            I2.Loc.LocalizationManager.RemoveSource(dlc.GetLanguageSource());

            ScreenManager.instance.RemoveConfig(dlc.GetEndOfEventPopupConfig());
            ScreenManager.instance.RemoveConfig(dlc.GetEventStartPopupConfig());
            ScreenManager.instance.RemoveConfig(dlc.GetInfoPopupConfig());
            ScreenManager.instance.RemoveConfig(dlc.GetRewardPopupConfig());

            dlc.UnloadAll();
        }

        private void SubmitEventStartedAnalytics()
        {
            // The start analytics use the active event from `SpecialEventsManager` rather than
            // `_parallelProgressionConfig`, and report the remaining time in hours.
            var activeEvent = SpecialEventsManager.Instance.GetActiveEvent<ParallelProgressionEvent>();

            var analytics = new ParallelProgressionStartEvent(activeEvent.id, activeEvent.GetRemainingTime().TotalHours);
            analytics.Submit();
        }

        private void CheckEventTimeout()
        {
            // Fires once remaining time is zero or negative. The timer is stopped right after, so
            // later ticks do not raise `OnEventTimeout` again.
            if (_parallelProgressionConfig.GetRemainingTime().TotalSeconds <= 0)
            {
                OnEventTimeout?.Invoke();
                StopTimer();
            }
        }

        private void StartTimer()
        {
            eventTimer = TPTimer.RunWithDelay(tickSeconds, CheckEventTimeout, -1);
        }

        private void StopTimer()
        {
            // The null and active checks let `StopTimer` run before any `StartTimer`, or after the
            // timer has already ended.
            if (eventTimer != null && eventTimer.IsActive)
            {
                eventTimer.Kill();
            }
        }
    }

}
