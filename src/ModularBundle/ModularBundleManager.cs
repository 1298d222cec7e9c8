/*
 * Runs a time-limited purchasable bundle offer: it picks an offer from the remote config, stores
 * it as JSON in the persistent data folder, counts down its remaining time, sells it through the
 * shop, grants its rewards and submits analytics events. Awake calls Init, which sets the
 * singleton, resolves the save path and reuses a saved offer or selects a new one through
 * CheckAvailableOffer. The shared state is _currentActiveOffer. StartAndSaveCurrentOffer writes it
 * to disk and starts the timer, and TickTimer reports the remaining time and purges the offer when
 * it runs out. A successful purchase grants the rewards, logs the bought event and then purges the
 * offer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JsonFx.Json;
using Match3;
using RSG;
using Valroren.Analytics;
using Valroren.Popups;
using Valroren.RemoteConfig;
using Valroren.ScreenFlow;
using FendaDex;
using FendaDex.Shop;
using FendaDex.Shop.Internal;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using PreGameBoosters = Match3.BoosterInfo.PreGameBoosters;
using InGameBoosters = Match3.BoosterInfo.InGameBoosters;

namespace ModularBundle
{
    public class ModularBundleManager : MonoBehaviour
    {
        /// <summary>
        /// Source tag passed with every currency and booster grant in GiveRewards.
        /// </summary>
        private const string GAME_BOOSTER_REWARD_LOCATION = "kBundleReward";
        /// <summary>
        /// Used both to test whether the bundle popup is already scheduled or showing and to
        /// schedule it.
        /// </summary>
        public const string MODULAR_BUNDLE_POPUP_ID = "modularBundlePopup";
        /// <summary>
        /// Lazy singleton: the first access with no instance creates a GameObject and adds this
        /// component. Adding it runs Awake, and Init inside Awake already assigns _instance, so the
        /// assignment below stores the same object again.
        /// </summary>
        public static ModularBundleManager instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("ModularBundleManager");

                    _instance = go.AddComponent<ModularBundleManager>();
                }
                return _instance;
            }
            // Refuses to replace an existing instance and only logs. Init writes _instance
            // directly and so bypasses this check.
            private set
            {
                if(_instance!=null)
                {
                    FenleLix.LogError("ModularBundleManager: Should not create another instance");
                    return;
                }

                _instance = value;
            }
        }

        /// <summary>
        /// Raised by StartAndSaveCurrentOffer after the offer is started and before it is written
        /// to disk. OnBundleStop is raised by PurgeCurrentOffer with true only after a successful
        /// purchase. It gets false on expiry, on a debug purge or when a stale saved offer is
        /// found.
        /// </summary>
        public Action OnBundleStart;
        public Action<bool> OnBundleStop;

        /// <summary>
        /// Reads only the in-memory offer and never the disk, so it stays null until
        /// CheckAvailableOffer has filled _currentActiveOffer. Init does that during Awake.
        /// </summary>
        public ModularBundleConfig GetActiveModularBundleConfig()
        {
            var currentConfig = GetActiveOffer();
            var config = currentConfig == null ? null : currentConfig.bundle;
            return config;
        }

        public bool HasBundleOffer()
        {
            return GetActiveModularBundleConfig() != null;
        }

        /// <summary>
        /// True when an unexpired offer file exists, meaning the offer was already started. Calling
        /// it has side effects, because CheckSavedOffer resumes the saved config and purges it when
        /// it has expired.
        /// </summary>
        public bool AlreadyShowedActiveOffer()
        {
            return CheckSavedOffer() != null;
        }

        /// <summary>
        /// Schedules the popup only when an offer is held in memory, no unexpired offer is saved
        /// yet, and the popup is not already scheduled or active; otherwise it only logs a warning.
        /// The created screen is passed to onShow through the local function popupCreated. This
        /// method never calls StartAndSaveCurrentOffer itself.
        /// </summary>
        public void ShowAndStartActiveOffer(Action<TPScreenBase> onShow = null)
        {
            bool hasBundleOffer = GetActiveOffer() != null;
            bool popupModularBundleIsActive = ScreenManager.instance.IsScheduledOrActive(MODULAR_BUNDLE_POPUP_ID);
            if (hasBundleOffer && !AlreadyShowedActiveOffer() && !popupModularBundleIsActive)
            {
                ScreenManager.instance.SchedulePopup(
                    MODULAR_BUNDLE_POPUP_ID,
                    null,
                    popupCreated);
            }
            else
            {
                FenleLix.LogWarning("[ModularBundleManager] no active bundle to start and show!");
            }

            void popupCreated(TPScreenBase popupBundle)
            {
                onShow?.Invoke(popupBundle);
            }
        }

        public ActiveBundleOfferConfig GetActiveOffer()
        {
            return _currentActiveOffer;
        }

        public bool HasExistentOffer()
        {
            // Falls back to reading the save file when nothing is held in memory, with the same
            // purge side effect as CheckSavedOffer.
            return _currentActiveOffer!=null || CheckSavedOffer()!=null;
        }

        /// <summary>
        /// Resolves the offer in a fixed order: the cached offer, then the saved file, then a fresh
        /// selection from the remote config. A freshly selected offer is only cached here and is
        /// not saved or timed until StartAndSaveCurrentOffer runs. Returns null when none of the
        /// three yields an offer.
        /// </summary>
        public ActiveBundleOfferConfig CheckAvailableOffer()
        {
            if(_currentActiveOffer != null)
            {
                return _currentActiveOffer;
            }

            _currentActiveOffer = CheckSavedOffer();

            if(_currentActiveOffer != null)
            {
                return _currentActiveOffer;
            }
            
            _currentActiveOffer = GetAvailableBundleOffer();
            
            return _currentActiveOffer;
        }

        /// <summary>
        /// Returns the bundle of every configured offer in BundleOffer sort order, with no
        /// availability or lock filtering. The loop bound is the capacity given to the constructor,
        /// which equals the number of configured offers; for example, 4 offers give capacity 4 and
        /// 4 bundles.
        /// </summary>
        public List<ModularBundleConfig> GetAllConfiguredOffers()
        {
            var bundleOffersRemoteConfig = ValrorenEconomyRemoteConfig.GetBundleOffersRemoteConfig();
            var availableModularBundles =
                new List<ModularBundleConfig>(bundleOffersRemoteConfig.bundleOffers.Length);
            var bundleOffers = new List<BundleOffer>(bundleOffersRemoteConfig.bundleOffers);
            bundleOffers.Sort();
            for (int i = 0; i < availableModularBundles.Capacity; i++)
            {
                availableModularBundles.Add(bundleOffers[i].bundle);
            }
            return availableModularBundles;
        }

        /// <summary>
        /// Requires an offer that has been started, because it uses both _currentActiveOffer and
        /// _tpStopWatch. The countdown stopwatch is paused while the store purchase is pending.
        /// OnTransactionFinished resumes it on failure or purges the offer on success.
        /// </summary>
        public void BuyCurrentOfferedProduct(Action<TPProduct, bool> callback)
        {
            _tpStopWatch.Pause();

            var product = TPApp.Shop.GetProduct(_currentActiveOffer.bundle.productID);

            TPApp.Shop.BuyWithIAP(product, (succeeded, reason) =>
            {
                // Runs before the caller's callback, so on success the rewards are already granted
                // and the offer purged when the callback sees the result.
                OnTransactionFinished(product, succeeded);
                callback?.Invoke(product, succeeded);
                
                if (succeeded)
                {
                    return;
                }

                // A declined payment or a user cancellation counts as a normal outcome; only other
                // failure reasons are logged as errors.
                if (reason != PurchaseFailureReason.PaymentDeclined &&
                    reason != PurchaseFailureReason.UserCancelled)
                {
                    var reasonStr = reason.ToString();

                    FenleLix.LogError($"ShopPopup: Failed IAP! {reasonStr}");
                }
            });
        }

        /// <summary>
        /// Listeners get the remaining time on every TickTimer call, including the final negative
        /// value delivered just before the purge.
        /// </summary>
        public void AddTickListener(UnityAction<TimeSpan> listener)
        {
            _tickEvent.AddListener(listener);
        }

        public void RemoveTickListener(UnityAction<TimeSpan> listener)
        {
            _tickEvent.RemoveListener(listener);
        }

        /// <summary>
        /// Remaining time is EndTime minus local DateTime.Now, and it is cached in
        /// _currentTimeSpan. For example, an EndTime of 18:00 at 17:45 gives 15 minutes, and the
        /// value turns negative once EndTime has passed. With no offer the result is a zero span.
        /// </summary>
        public TimeSpan GetTimeSpanForCurrentOffer()
        {
            if(_currentActiveOffer == null)
            {
                return new TimeSpan();
            }
            _currentTimeSpan = _currentActiveOffer.EndTime - DateTime.Now;
            return _currentTimeSpan;
        }

        /// <summary>
        /// Requires an active offer. Each reward key is classified through rewardTypes. Currency
        /// amounts are summed, so two currency entries of 100 and 250 give softCurrencyOffered 350.
        /// Booster amounts go to the helpers below, and reward kinds outside the three cases are
        /// ignored.
        /// </summary>
        public void LogBundleOfferedEvent()
        {
            var bundleEvent = new BundleOfferedEvent();
            // The booster helpers take the base event type and choose which fields to add to by
            // testing its runtime type.
            var timeEvent = bundleEvent as TPAnalyticsEvent;

            bundleEvent.productId = _currentActiveOffer.bundle.productID;
            bundleEvent.bundleId = _currentActiveOffer.bundle.bundleID;

            foreach(var reward in _currentActiveOffer.bundle.bundleRewards)
            {
                switch(ModularBundleConstants.rewardTypes[reward.Key])
                {
                    case ModularBundleConstants.ModularBundleRewardTypes.Currency:
                        bundleEvent.softCurrencyOffered += reward.Value;
                        break;
                    case ModularBundleConstants.ModularBundleRewardTypes.PreGameBooster:
                        UpdateBundleEventPreGameBooster(ref timeEvent,
                            ModularBundleConstants.rewardPreGameBoosterMapping[reward.Key], reward.Value);
                        break;
                    case ModularBundleConstants.ModularBundleRewardTypes.InGameBooster:
                        UpdateBundleEventInGameBooster(ref timeEvent,
                            ModularBundleConstants.rewardInGameBoosterMapping[reward.Key], reward.Value);
                        break;
                }
            }

            bundleEvent.discountOffered = _currentActiveOffer.bundle.discountAmount;
            bundleEvent.Submit();
        }

        /// <summary>
        /// Same aggregation as LogBundleOfferedEvent but for the bought event. It is called by
        /// OnTransactionFinished after GiveRewards and before PurgeCurrentOffer, which clears the
        /// offer it reads.
        /// </summary>
        public void LogBundleBoughtEvent()
        {
            var bundleEvent = new BundleBoughtEvent();
            var timeEvent = bundleEvent as TPAnalyticsEvent;

            bundleEvent.productId = _currentActiveOffer.bundle.productID;
            bundleEvent.bundleId = _currentActiveOffer.bundle.bundleID;

            foreach(var reward in _currentActiveOffer.bundle.bundleRewards)
            {
                switch(ModularBundleConstants.rewardTypes[reward.Key])
                {
                    case ModularBundleConstants.ModularBundleRewardTypes.Currency:
                        bundleEvent.softCurrencyOffered += reward.Value;
                        break;
                    case ModularBundleConstants.ModularBundleRewardTypes.PreGameBooster:
                        UpdateBundleEventPreGameBooster(ref timeEvent,
                            ModularBundleConstants.rewardPreGameBoosterMapping[reward.Key], reward.Value);
                        break;
                    case ModularBundleConstants.ModularBundleRewardTypes.InGameBooster:
                        UpdateBundleEventInGameBooster(ref timeEvent,
                            ModularBundleConstants.rewardInGameBoosterMapping[reward.Key], reward.Value);
                        break;
                }
            }
            
            bundleEvent.discountOffered = _currentActiveOffer.bundle.discountAmount;
            bundleEvent.Submit();
        }

        /// <summary>
        /// Trigger input: the player's number of attempts on the current level, as reported by
        /// PlayerStatus.
        /// </summary>
        public int GetTriggerNumberOfTries()
        {
            return PlayerStatus.GetNumberOfTimesOnActualLevel();
        }

        /// <summary>
        /// A missing or unparsable stored date yields DateTime.MinValue. SaveLastOfferDate writes
        /// the value with DateTime.ToString, and it is parsed back here in the same current-culture
        /// format.
        /// </summary>
        public DateTime GetTriggerLastOfferDate()
        {
            DateTime date;
            return DateTime.TryParse(PlayerPrefs.GetString(TRIGGER_LAST_OFFER_DATE_KEY, string.Empty), out date) ? date : DateTime.MinValue;
        }

        // [FOR DEBUG]
        public void DebugPurgeCurrentOffer()
        {
            PurgeCurrentOffer();
        }
        
        // [FOR DEBUG]
        public void DebugPurgeLastOfferDate()
        {
            // Stores DateTime.MinValue as text, so GetTriggerLastOfferDate reads back the same
            // earliest date it uses when no date is stored.
            PlayerPrefs.SetString(TRIGGER_LAST_OFFER_DATE_KEY, DateTime.MinValue.ToString());
        }

        /// <summary>
        /// Requires _currentActiveOffer to be set, normally by CheckAvailableOffer. Any earlier
        /// save file is logged and deleted first, so at most one offer stays on disk. The offer is
        /// then started, announced, dated, written as JSON, and finally timed.
        /// </summary>
        public void StartAndSaveCurrentOffer()
        {
            if(File.Exists(_activeBundleOfferPath))
            {
                var reader = new StreamReader(_activeBundleOfferPath);
                FenleLix.LogError("ModularBundleManager: there was a previous offer saved - " + reader.ReadToEnd());
                reader.Dispose();
                reader.Close();
                File.Delete(_activeBundleOfferPath);
            }
            // Runs before serialization, so the state StartOffer sets on the config is part of
            // what gets written to the file.
            _currentActiveOffer.StartOffer();
            OnBundleStart?.Invoke();

            SaveLastOfferDate();
            
            var writer = File.CreateText(_activeBundleOfferPath);
            writer.Write(JsonWriter.Serialize(_currentActiveOffer));
            writer.Close();

            // Does nothing apart from a warning if a stopwatch already exists.
            StartBundleLogicalTimer();
        }

        /// <summary>
        /// Null means no offer. It is filled by CheckAvailableOffer and cleared by
        /// PurgeCurrentOffer.
        /// </summary>
        private ActiveBundleOfferConfig _currentActiveOffer;
        
        /// <summary>
        /// Set only in Init; every disk read, write and delete depends on Init having run.
        /// </summary>
        private string _activeBundleOfferPath;

        private UnityEvent<TimeSpan> _tickEvent;

        /// <summary>
        /// Non-null exactly while a countdown exists. StartBundleLogicalTimer treats null as
        /// meaning there is no timer, and PurgeCurrentOffer pauses it and clears it.
        /// </summary>
        private TPStopWatch _tpStopWatch;

        /// <summary>
        /// Last remaining time computed by GetTimeSpanForCurrentOffer.
        /// </summary>
        private TimeSpan _currentTimeSpan;

        private static ModularBundleManager _instance = null;

        /// <summary>
        /// Concrete event type that Init instantiates for _tickEvent.
        /// </summary>
        [Serializable]
        private class ModularBundleManagerTickEvent : UnityEvent<TimeSpan>
        {
        }

        /// <summary>
        /// Resumes the countdown only when the offer resolved by CheckAvailableOffer equals a
        /// second read of the save file, as judged by ActiveBundleOfferConfig.Equals. In practice
        /// this means an offer started in an earlier session that has not yet expired. A newly
        /// selected offer gets no timer here. _tickEvent is created before the offer check so it
        /// exists before any timer can tick.
        /// </summary>
        private void Init()
        {
            _instance = this;
            // Keeps the manager and its timer alive across scene loads.
            DontDestroyOnLoad(gameObject);
            _activeBundleOfferPath = Application.persistentDataPath + "/activeBundleOffer.json";

            _tickEvent = new ModularBundleManagerTickEvent();
            var availableOffer = CheckAvailableOffer();
            var offer = CheckSavedOffer();
            if (availableOffer != null &&
                offer != null &&
                offer.Equals(availableOffer))
            {
                StartBundleLogicalTimer();
            }
        }

        /// <summary>
        /// Ensures at most one countdown. TickTimer is passed as the callback, with a 1.0f delay.
        /// </summary>
        private void StartBundleLogicalTimer()
        {
            if(_tpStopWatch != null)
            {
                FenleLix.LogWarning("Cant create another timer for active bundle!");
                return;
            }
            _tpStopWatch = TPTimer.RunWithDelay(1.0f, TickTimer, -1);
        }

        /// <summary>
        /// For each trigger of the chosen offer that contains the K_DAYSOUT key,
        /// PlayerStatus.UpdateLastApplicationPauseDate is called, once per matching trigger. It
        /// runs when an offer is selected, not when it is started.
        /// </summary>
        private void ResetUsedTriggers(BundleOffer selectedOffer)
        {
            for(int i=0; i<selectedOffer.triggers.Length; ++i)
            {
                var trigger = selectedOffer.triggers[i];
                if(trigger.ContainsKey(ModularBundleTriggers.K_DAYSOUT))
                {
                    PlayerStatus.UpdateLastApplicationPauseDate();
                }
            }
        }


        #region SAVE_AND_LOAD_INFO

        /// <summary>
        /// PlayerPrefs key shared by SaveLastOfferDate, GetTriggerLastOfferDate and the debug
        /// reset.
        /// </summary>
        private const string TRIGGER_LAST_OFFER_DATE_KEY = "triggerLastOfferedDateKey";

        private void SaveLastOfferDate()
        {
            PlayerPrefs.SetString(TRIGGER_LAST_OFFER_DATE_KEY, DateTime.Now.ToString());            
        }

        /// <summary>
        /// A missing file is logged and yields null, and an empty file also yields null. A parsed
        /// config is resumed before its EndTime is compared with the local time. If it has expired,
        /// PurgeCurrentOffer deletes the file, clears the in-memory offer, stops the timer and
        /// raises OnBundleStop(false). Checking therefore changes state.
        /// </summary>
        private ActiveBundleOfferConfig CheckSavedOffer()
        {
            var savedJsonOffer = string.Empty;

            StreamReader reader;
            try
            {
                reader = new StreamReader (_activeBundleOfferPath);
                savedJsonOffer = reader.ReadToEnd ();
            }
            catch (FileNotFoundException e)
            {
                FenleLix.Log(e.Message);
                return null;
            }

            if(!string.IsNullOrEmpty(savedJsonOffer))
            {
                var activeBundleOfferConfig = JsonReader.Deserialize<ActiveBundleOfferConfig>(savedJsonOffer);
                // Closes the reader before any PurgeCurrentOffer call, so the file is not held
                // open when it is deleted.
                reader.Close ();
                if(activeBundleOfferConfig != null)
                {
                    activeBundleOfferConfig.ResumeOffer();
                    if(activeBundleOfferConfig.EndTime > DateTime.Now)
                    {
                        return activeBundleOfferConfig;
                    }
                    else
                    {
                        PurgeCurrentOffer();
                    }
                }
                else
                {
                    FenleLix.LogError("ModularBundleManager: active offer could not be serialized from correpondent Json! Json File: " + savedJsonOffer);
                }
            }

            return null;
        }

        /// <summary>
        /// File.Delete does not throw when the file is already absent, so purging an offer that was
        /// never saved still clears memory and the timer and raises OnBundleStop.
        /// transactionSucceeded is true only when called from a successful purchase.
        /// </summary>
        private void PurgeCurrentOffer(bool transactionSucceeded=false)
        {
            File.Delete(_activeBundleOfferPath);
            _currentActiveOffer = null;
            if(_tpStopWatch != null)
            {
                _tpStopWatch.Pause();
                _tpStopWatch = null;
            }
            OnBundleStop?.Invoke(transactionSucceeded);
        }

        #endregion SAVE_AND_LOAD_INFO

        #region BUNDLE_SELECT_LOGIC
        /// <summary>
        /// Keeps the configured offers that report themselves available and contain no locked
        /// booster reward. The out list is always assigned and may be empty.
        /// </summary>
        private void InitAvailableOffers(out List<BundleOffer> availableOffers)
        {
            var _availableOffers = new List<BundleOffer>();
            
            var bundleOffersRemoteConfig = ValrorenEconomyRemoteConfig.GetBundleOffersRemoteConfig();
            
            foreach (var offer in bundleOffersRemoteConfig.bundleOffers)
            {
                if (offer.IsAvailable() && !IsOfferLocked(offer))
                {
                    _availableOffers.Add(offer);
                }
            }
                
            availableOffers = _availableOffers; 
        }

        /// <summary>
        /// An offer is locked when any of its booster rewards maps to a booster the player has not
        /// unlocked yet. Currency rewards never lock an offer. For example, an offer with coins and
        /// one locked pre-game booster is excluded.
        /// </summary>
        private bool IsOfferLocked(BundleOffer offer)
        {
            foreach (var reward in offer.bundle.bundleRewards)
            {
                if (ModularBundleConstants.rewardTypes[reward.Key] == ModularBundleConstants.ModularBundleRewardTypes.PreGameBooster &&
                    PlayerStatus.IsBoosterLocked(ModularBundleConstants.rewardPreGameBoosterMapping[reward.Key]))
                {
                    return true;
                }
                else if (ModularBundleConstants.rewardTypes[reward.Key] == ModularBundleConstants.ModularBundleRewardTypes.InGameBooster &&
                            PlayerStatus.IsBoosterLocked(ModularBundleConstants.rewardInGameBoosterMapping[reward.Key]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sorts the list in place by BundleOffer's ordering and picks the first entry. A new
        /// ActiveBundleOfferConfig then takes that entry's duration and bundle. An empty list
        /// returns null.
        /// </summary>
        private ActiveBundleOfferConfig SelectActiveBundleOffer(List<BundleOffer> availableOffers)
        {   
            ActiveBundleOfferConfig selectedBundleOffer = null;  

            if(availableOffers.Count > 0)
            {
                availableOffers.Sort();        
                var firstBundleOffer = availableOffers[0];
                ResetUsedTriggers(firstBundleOffer);
                
                selectedBundleOffer = new ActiveBundleOfferConfig();
                selectedBundleOffer.duration = firstBundleOffer.duration;
                selectedBundleOffer.bundle = firstBundleOffer.bundle;
            }

            return selectedBundleOffer;            
        }

        private ActiveBundleOfferConfig GetAvailableBundleOffer()
        {
            List<BundleOffer> availableOffers;            
            InitAvailableOffers(out availableOffers);

            // Returns null when no configured offer passes the filters.
            if (availableOffers != null && availableOffers.Count > 0)
            {
                return SelectActiveBundleOffer(availableOffers);
            }

            return null;
        }

        #endregion BUNDLE_SELECT_LOGIC

        #region BUY_OFFER

        /// <summary>
        /// Must run before PurgeCurrentOffer, because it reads the offer through GetActiveOffer.
        /// Currency rewards are credited directly. A booster reward whose key is missing from its
        /// mapping is logged and skipped rather than throwing, whereas the analytics methods index
        /// the mappings directly.
        /// </summary>
        private void GiveRewards()
        {
            var bundle = GetActiveOffer().bundle;
            var bundleId = bundle.bundleID;

            PreGameBoosters preGameBooster;
            InGameBoosters inGameBooster;
            
            foreach (var kvp in bundle.bundleRewards)
            {
                var kind = ModularBundleConstants.rewardTypes[kvp.Key];
                switch (kind)
                {
                    case ModularBundleConstants.ModularBundleRewardTypes.Currency:
                    {
                        PlayerStatus.IncrementSC(kvp.Value, GAME_BOOSTER_REWARD_LOCATION);
                        break;
                    }

                    case ModularBundleConstants.ModularBundleRewardTypes.InGameBooster:
                    {
                        if (ModularBundleConstants.rewardInGameBoosterMapping.TryGetValue(kvp.Key,
                            out inGameBooster))
                        {
                            PlayerStatus.UpdateInGameBooster(inGameBooster, kvp.Value, GAME_BOOSTER_REWARD_LOCATION);
                        }
                        else
                        {
                            FenleLix.LogError($"ModularBundleManager: type of inGame reward({kvp.Key}) not existent in rewardInGameBoosterMapping");
                        }

                        break;
                    }

                    case ModularBundleConstants.ModularBundleRewardTypes.PreGameBooster:
                    {
                        if (ModularBundleConstants.rewardPreGameBoosterMapping.TryGetValue(kvp.Key,
                            out preGameBooster))
                        {
                            PlayerStatus.UpdatePreGameBooster(preGameBooster, kvp.Value, GAME_BOOSTER_REWARD_LOCATION);
                        }
                        else
                        {
                            FenleLix.LogError($"ModularBundleManager: type of preGame reward ({kvp.Key}) not existent in rewardPreGameBoosterMapping");
                        }

                        break;
                    }
                }
            }
        }

        #endregion BUY_OFFER

        /// <summary>
        /// Listeners always get the new value before the expiry check, so they see one negative
        /// value before the purge. Only a strictly negative span purges; exactly zero remaining
        /// does not.
        /// </summary>
        private void TickTimer()
        {
            _currentTimeSpan = GetTimeSpanForCurrentOffer();            
            _tickEvent?.Invoke(_currentTimeSpan);
            if(_currentTimeSpan.Ticks<0)
            {
                PurgeCurrentOffer();
            }
        }

        /// <summary>
        /// On success it grants the rewards, logs the bought event while the offer still exists,
        /// then purges with true. On failure it only resumes the stopwatch paused in
        /// BuyCurrentOfferedProduct.
        /// </summary>
        private void OnTransactionFinished(TPProduct senderProduct, bool success)
        {
            if(success)
            {
                GiveRewards();

                LogBundleBoughtEvent();
                PurgeCurrentOffer(true);                
            }
            else
            {
                _tpStopWatch.Resume();
            }
        }

        /// <summary>
        /// The runtime type of the event picks which event's fields to add to; both event types use
        /// the same field names. For example, MORE_MOVES with amount 3 adds 3 to moreMovesOffered.
        /// Boosters without a case, and any other event type, are ignored.
        /// </summary>
        private void UpdateBundleEventPreGameBooster(ref TPAnalyticsEvent bundleEvent, PreGameBoosters preGameBooster, int amount)
        {
            if(bundleEvent is BundleOfferedEvent)
            {
                var bundleOfferedEvent = bundleEvent as BundleOfferedEvent;
                switch(preGameBooster)
                {
                    case PreGameBoosters.MORE_MOVES:
                    {
                        bundleOfferedEvent.moreMovesOffered += amount;
                        break;
                    }
                    case PreGameBoosters.LINE_AREA:
                    {
                        bundleOfferedEvent.bombsAndStripedFruitOffered += amount;
                        break;
                    }
                    case PreGameBoosters.RAINBOW:
                    {
                        bundleOfferedEvent.pregameRainbowsOffered += amount;
                        break;
                    }
                    case PreGameBoosters.DOUBLE_LINE:
                    {
                        bundleOfferedEvent.DoubleLineOffered += amount;
                        break;
                    }
                    case PreGameBoosters.DOUBLE_AREA:
                    {
                        bundleOfferedEvent.DoubleAreaOffered += amount;
                        break;
                    }
                    case PreGameBoosters.RAINBOW_AREA:
                    {
                        bundleOfferedEvent.RainbowAreaOffered += amount;
                        break;
                    }
                }
            }
            else if(bundleEvent is BundleBoughtEvent)
            {
                var bundleOfferedEvent = bundleEvent as BundleBoughtEvent;
                switch(preGameBooster)
                {
                    case PreGameBoosters.MORE_MOVES:
                    {
                        bundleOfferedEvent.moreMovesOffered += amount;
                        break;
                    }
                    case PreGameBoosters.LINE_AREA:
                    {
                        bundleOfferedEvent.bombsAndStripedFruitOffered += amount;
                        break;
                    }
                    case PreGameBoosters.RAINBOW:
                    {
                        bundleOfferedEvent.pregameRainbowsOffered += amount;
                        break;
                    }
                    case PreGameBoosters.DOUBLE_LINE:
                    {
                        bundleOfferedEvent.DoubleLineOffered += amount;
                        break;
                    }
                    case PreGameBoosters.DOUBLE_AREA:
                    {
                        bundleOfferedEvent.DoubleAreaOffered += amount;
                        break;
                    }
                    case PreGameBoosters.RAINBOW_AREA:
                    {
                        bundleOfferedEvent.RainbowAreaOffered += amount;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same dispatch as the pre-game version for in-game boosters. For example, POPSICLE_LINE
        /// with amount 2 adds 2 to stripedPopsiclesOffered. Other boosters and event types are
        /// ignored.
        /// </summary>
        private void UpdateBundleEventInGameBooster(ref TPAnalyticsEvent bundleEvent, InGameBoosters inGameBooster, int amount)
        {
            if(bundleEvent is BundleOfferedEvent)
            {
                var bundleOfferedEvent = bundleEvent as BundleOfferedEvent;
                switch(inGameBooster)
                {
                    case InGameBoosters.POPSICLE:
                    {
                        bundleOfferedEvent.popsiclesOffered += amount;
                        break;
                    }
                    case InGameBoosters.POPSICLE_LINE:
                    {
                        bundleOfferedEvent.stripedPopsiclesOffered += amount;
                        break;
                    }
                    case InGameBoosters.RAINBOW:
                    {
                        bundleOfferedEvent.ingameRainbowsOffered += amount;
                        break;
                    }
                }
            }
            else if(bundleEvent is BundleBoughtEvent)
            {
                var bundleOfferedEvent = bundleEvent as BundleBoughtEvent;
                switch(inGameBooster)
                {
                    case InGameBoosters.POPSICLE:
                    {
                        bundleOfferedEvent.popsiclesOffered += amount;
                        break;
                    }
                    case InGameBoosters.POPSICLE_LINE:
                    {
                        bundleOfferedEvent.stripedPopsiclesOffered += amount;
                        break;
                    }
                    case InGameBoosters.RAINBOW:
                    {
                        bundleOfferedEvent.ingameRainbowsOffered += amount;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Also runs when the lazy instance getter adds the component, so Init covers both a
        /// scene-placed manager and one created on demand.
        /// </summary>
        private void Awake()
        {
            Init();
        }
    }
}
