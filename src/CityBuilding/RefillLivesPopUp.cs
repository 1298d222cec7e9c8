/*
 * Shows the player's lives and offers ways to get more. Awake subscribes UpdateLayout to lives
 * changes, builds a punch-scale sequence that replays on each later change, and starts a
 * coroutine. Every second, that coroutine writes the time to the next life into a shared buffer,
 * and UpdateTimer substitutes it into the localized description. TryRefillLives spends soft
 * currency or opens the shop. AskForLives routes through Facebook login, re-entering itself as the
 * login listener. OnDestroy may prompt about local notifications and releases the subscription,
 * screen lock and back key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using I2.Loc;
using Match3;
using Valroren.RemoteConfig;
using Valroren.ScreenFlow;
using Valroren.Social;
using FendaDex;
using FendaDex.Analytics;
using UnityEngine;
using UnityEngine.UI;

namespace CityBuilding
{
    public class RefillLivesPopUp : PopupBase
    {
        [Header("Refill Lives")]
        public Text titleText;
        public Text descriptionText;
        /// <summary>
        /// LoadLayout uses index 0 for the full-lives layout and index 1 for the refill offer.
        /// </summary>
        public GameObject[] layoutGroups;
        public Text refillValueText;

        public Text livesValueText;
        public Vector3 scaleFactor;
        public float animationTime = 0.5f;
        public int vibrato;
        public float elasticity;

        // animation
        private Sequence _livesSequence;
        private Vector3 regularScale;
        /// <summary>
        /// False until the first UpdateLayout, so the count set from Awake appears without the
        /// punch animation.
        /// </summary>
        private bool _initialized;

        private int _currentLives = -1;
        private string _timeString;
        /// <summary>
        /// Holds the mm:ss text that CheckOnLivesTimer writes and UpdateTimer reads; Awake creates
        /// it before the first UpdateLayout needs it.
        /// </summary>
        private StringBuilder _timeBuilder;

        private const string SC_CREDITS_LIVES = "kBuyRefillLives";
        private const string SC_PLAYER = "playerSC";
        private const string PRODUCT_LIVES = "kProductLives";
        private const string LIVES_REFILLED_LOCALE_KEY = "lives_refilled";
        private const string LIVES_FULL_DESC_LOCALE_KEY = "lives_full_desc";
        private const string NO_LIVES_TITLE_LOCALE_KEY = "no_lives_title";
        private const string GET_MORE_LIVES_TITLE_LOCALE_KEY = "get_more_lives_title";
        private const string NEXT_LIFE_DESCRIPTION_LOCALE_KEY = "next_life_description";

        public bool triedAskLives { get; private set; }

        private Action<int> _updateLivesAction;

        public void LoadLayout()
        {
            // At full lives there is no price or countdown to show, so the refill layout and the
            // timer are skipped.
            if (_currentLives == PlayerStatus.MAX_LIVES)
            {
                titleText.text = LocalizationManager.GetTermTranslation(LIVES_REFILLED_LOCALE_KEY);
                descriptionText.text = LocalizationManager.GetTermTranslation(LIVES_FULL_DESC_LOCALE_KEY);
                ToggleLayout(0);
                return;
            }

            if (_currentLives > 0)
            {
                titleText.text = LocalizationManager.GetTermTranslation(GET_MORE_LIVES_TITLE_LOCALE_KEY);
            }
            else
            {
                titleText.text = LocalizationManager.GetTermTranslation(NO_LIVES_TITLE_LOCALE_KEY);
            }

            ToggleLayout(1);
            descriptionText.text = LocalizationManager.GetTermTranslation(NEXT_LIFE_DESCRIPTION_LOCALE_KEY);
            refillValueText.text = ValrorenEconomyRemoteConfig.GetLivesRemoteConfig().refillPrice.ToString();

            // Overwrites the description just set with the filled-in time. On the first call from
            // Awake the buffer is still empty, so the placeholder becomes an empty string until
            // CheckOnLivesTimer's first pass.
            UpdateTimer();
        }

        public void AskForLivesButtonPressed()
        {
            AskForLives();
        }
        
        /// <summary>
        /// Serves two callers: the button passes no result and starts the flow, while
        /// FacebookManager calls back with the login result after the Login below.
        /// </summary>
        public void AskForLives(FacebookLogInOutResult result = null)
        {
            var facebookManager = FacebookManager.instance;
            if (result != null) 
            {
                facebookManager.RemoveLogInListener(AskForLives);
                TPTouchLocker.UnlockScreen();
                TPBackKeyManager.EnableHandleBackKey();
                
                // The follow-up popup waits until this one has finished hiding.
                OnHide += () =>
                {
                    if (result.success)
                    {
                        FacebookScreenFlow.instance.ShowFacebookAskLivesPopup();
                    } 
                    else 
                    {
                        FendaDex.FenleLix.LogError("RefillLivesPopup: could not connect to facebook because - " + result.message);
                        FacebookScreenFlow.instance.ShowFacebookNotConnectedPopup(() =>
                        {
                            LivesScreenFlow.instance.ShowLivesPopup(false);
                        });
                    }
                };

                triedAskLives = true;

                HidePopUp();
                return;
            }
            
            // The screen stays locked through a Facebook login until the callback branch above
            // releases it; OnDestroy also releases it.
            TPTouchLocker.LockScreen(Valroren.AppManager.instance.waitingScreenPrefab);
            TPBackKeyManager.EnableHandleBackKey(false);

            // Checked in order: social available, then internet, then login state. A logged-in
            // player with internet but no social lands in the last branch, which only releases the
            // lock.
            if (TPApp.Social.IsAvailable)
            {
                triedAskLives = true;
                HidePopUp();
                FacebookScreenFlow.instance.ShowFacebookAskLivesPopup();
            }
            else if (!Utils.CheckInternetConnection())
            {
                FendaDex.FenleLix.LogError("RefillLivesPopup: could not go to ask lives - NOT CONNECTED");

                OnHide += () =>
                {
                    FacebookScreenFlow.instance.ShowFacebookNotConnectedPopup(() =>
                    {
                        LivesScreenFlow.instance.ShowLivesPopup(false);
                    });
                };

                triedAskLives = true;
                HidePopUp();
            }
            else if(!facebookManager.IsLoggedIn())
            {
                // Registering this same method makes the login result re-enter it with a non-null
                // result.
                facebookManager.AddLogInListener(AskForLives);
                facebookManager.Login();
            }
            else
            {
                TPTouchLocker.UnlockScreen();
                TPBackKeyManager.EnableHandleBackKey();
            }
        }

        public void TryRefillLives()
        {
            int currentCredits = PlayerStatus.GetCurrentSC();
            
            LivesRemoteConfig livesConfig = ValrorenEconomyRemoteConfig.GetLivesRemoteConfig();
            // With a price of 100, 120 credits become 20 and five lives are added. With 80 credits
            // nothing is spent, a no-currency event reports 80 against 100, and the shop opens.
            if (currentCredits >= livesConfig.refillPrice)
            {
                TPApp.Audio.PlaySound("sfx_lives_buy_refill");

                PlayerStatus.IncrementSC(-livesConfig.refillPrice, SC_CREDITS_LIVES);
                // The number of lives added is the literal 5, not a remote-config value.
                LivesManager.instance.IncreaseLives(5, SC_CREDITS_LIVES, 0);
            }
            else
            {
                List<AnalyticsParameter> analyticsEvent = new List<AnalyticsParameter>();
                analyticsEvent.Add(new AnalyticsParameter("fail_transaction_id", TPAnalytics.GenerateUniqueString()));
                analyticsEvent.Add(new AnalyticsParameter("fail_transaction_credit", SC_PLAYER));
                analyticsEvent.Add(new AnalyticsParameter("fail_credit_current", (double)currentCredits));
                analyticsEvent.Add(new AnalyticsParameter("fail_credit_delta", (double)livesConfig.refillPrice));
                analyticsEvent.Add(new AnalyticsParameter("fail_transaction_source", PRODUCT_LIVES));
                TPSingleton<TPAnalytics>.Instance.SendEvent("tp_no_currency", analyticsEvent);

                // Once the shop appears, the refill popup is requested again.
                ShopScreenFlow.instance.ShowShopPopup(null).OnShow += () =>
                {
                    LivesScreenFlow.instance.ShowRefillLivesPopup(false);
                };
            }
        }

        private void ToggleLayout(int index)
        {
            for (int i = 0; i < layoutGroups.Length; i++)
            {
                if (i == index)
                {
                    layoutGroups[i].SetActive(true);
                }
                else
                {
                    layoutGroups[i].SetActive(false);
                }
            }
        }

        private void UpdateTimer()
        {
            // Skipped at full lives so the full-lives description from LoadLayout is not
            // overwritten.
            if (_currentLives < PlayerStatus.MAX_LIVES)
            {
                _timeString = LocalizationManager.GetTermTranslation(NEXT_LIFE_DESCRIPTION_LOCALE_KEY);
                _timeString = _timeString.Replace("{[time]}", _timeBuilder.ToString());
                descriptionText.text = _timeString;
            }
        }

        private void UpdateLayout(int newLives)
        {
            _currentLives = newLives;

            // Restart replays the punch from its start on every change after the first.
            if (_initialized)
            {
                livesValueText.text = _currentLives + "";
                _livesSequence.Restart();
            }
            else
            {
                livesValueText.text = _currentLives + "";
                _initialized = true;
            }

            LoadLayout();
        }

        private IEnumerator CheckOnLivesTimer()
        {
            // One wait object is reused for every pass of the loop, which runs until this
            // component's coroutines stop.
            WaitForSeconds _wait = new WaitForSeconds(1);
            while (true)
            {
                if (LivesManager.instance.CurrentLives < PlayerStatus.MAX_LIVES)
                {
                    int minutes = 0;
                    int seconds = 0;
                    double timer = LivesManager.instance.LivesTimer();
                    // A timer of zero or less shows 00:00. A timer of 125.7 s truncates to 125,
                    // giving 2 minutes and 5 seconds, written as 02:05.
                    if (timer > 0)
                    {
                        minutes = (int)timer / 60;
                        seconds = (int)timer % 60;
                    }

                    _timeBuilder.Length = 0;
                    _timeBuilder.AppendFormat("{0}:{1}", minutes.ToString("00"), seconds.ToString("00"));
                    UpdateTimer();
                }

                yield return _wait;
            }
        }

        private void CheckForNotification()
        {
            string notificationCounterKey = "IOS_NOTIFICATION_COUNTER";
            if (PlayerStatus.GetCurrentLives() < PlayerStatus.MAX_LIVES && !PlayerPrefs.HasKey("LOCAL_NOTIFICATIONS_LOCK"))
            {
                // The counter alternates. No key or a 1 shows the prompt and stores 0, while a 0
                // stores 1, so while lives are below max and the lock key is absent the prompt
                // appears on every other destroy.
                if (!PlayerPrefs.HasKey(notificationCounterKey) || PlayerPrefs.GetInt(notificationCounterKey) == 1)
                {
                    LivesScreenFlow.instance.ShowIOSLocalNotificationPopUp();
                    PlayerPrefs.SetInt(notificationCounterKey, 0);
                }
                else if (PlayerPrefs.GetInt(notificationCounterKey) == 0)
                {
                    PlayerPrefs.SetInt(notificationCounterKey, 1);
                }
            }

            // Cleared on every destroy, whichever branch ran above.
            TPSingleton<PlayerStatus>.Instance.LostAllLives = false;
        }
        
        private void Awake()
        {
            base.Awake();
            _timeBuilder = new StringBuilder();

            _updateLivesAction = UpdateLayout;
            PlayerStatus.currentLivesChanged += _updateLivesAction;
            
            _livesSequence = DOTween.Sequence();
            _livesSequence.SetAutoKill(false);

            regularScale = livesValueText.rectTransform.localScale;

            var punchScaleTween = livesValueText.rectTransform.DOPunchScale(scaleFactor, animationTime, vibrato, elasticity);
            _livesSequence.Append(punchScaleTween);

            // Sets the first count without the punch and builds the layout.
            UpdateLayout(LivesManager.instance.CurrentLives);

            triedAskLives = false;

            StartCoroutine(CheckOnLivesTimer());
        }
        
        private void Start()
        {
            base.Start();
            // Unschedules the IOSLocalNotificationPopUp screen; CheckForNotification in OnDestroy
            // may show it again.
            ScreenManager.instance.UnscheduleScreen("IOSLocalNotificationPopUp");
        }

        private void OnDestroy()
        {
            CheckForNotification();
            PlayerStatus.currentLivesChanged -= _updateLivesAction;
            // Releases the lock and back key in case the ask flow left them held.
            TPTouchLocker.UnlockScreen();
            TPBackKeyManager.EnableHandleBackKey();
        }
    }
}
