/*
 * Wraps social login, logout and app invites and re-raises their results as UnityEvents for
 * screens to subscribe to. The instance getter creates a GameObject on first use, and Awake
 * registers that object, keeps it across scene loads and adds the FacebookLivesController reached
 * through fbLivesController. The class also records the first successful login, gates a one-time
 * connect reward, and limits the invite-friends popup to once per calendar day. Start prefetches
 * friends and requests when the player is already logged in.
 */
using System;
using System.Collections.Generic;
using Match3;
using FendaDex;
using FendaDex.Social;
using UnityEngine;
using UnityEngine.Events;

namespace Valroren.Social
{
    public class FacebookManager : MonoBehaviour
    {
        //============================ Variables =============================
        private static FacebookManager _instance;

        private UnityEvent<FacebookLogInOutResult> _logInEvent;
        private UnityEvent<FacebookLogInOutResult> _logOutEvent;
        private UnityEvent<bool> _inviteEvent;

        /// <summary>
        /// Set by SetDidDoneActivityInScreen; CanOpenInviteFriendsPopup resets it whenever it
        /// reaches the date check.
        /// </summary>
        bool _didActivityInScreen;

        FacebookLivesController _fbLivesController;

        //============================ Events =============================
        [Serializable]
        private class FacebookManagerLoginResultEvent : UnityEvent<FacebookLogInOutResult> { }

        [Serializable]
        private class FacebookManagerInviteEvent : UnityEvent<bool> { }

        //============================ Getters and Setters =============================
        public static FacebookManager instance
        {
            get
            {
                if (_instance == null)
                {
                    // Adding the component runs its Awake, which assigns _instance itself.
                    var go = new GameObject(typeof(FacebookManager).Name);
                    _instance = go.AddComponent<FacebookManager>();
                }

                return _instance;
            }
            private set
            {
                if (_instance != null)
                {
                    FenleLix.LogError("FacebookManager: Should not create another instance");
                    return;
                }

                _instance = value;
            }
        }

        public FacebookLivesController fbLivesController
        {
            get { return _fbLivesController; }
        }

        //============================ Methods =============================
        private void Init()
        {
            // _instance is set before the lives controller is added, so calls that controller
            // makes through FacebookManager.instance find this object instead of creating another.
            _instance = this;
            DontDestroyOnLoad(gameObject);

            // The controller sits on the same GameObject, so DontDestroyOnLoad keeps it as well.
            _fbLivesController = gameObject.AddComponent<FacebookLivesController>();
            FenleLix.Assert(_fbLivesController != null, "FacebookManager: lives controller should not be null!");

            // Instantiate Events
            _logInEvent = new FacebookManagerLoginResultEvent();
            _logOutEvent = new FacebookManagerLoginResultEvent();
            _inviteEvent = new FacebookManagerInviteEvent();
        }

        //Constantly check if this is the user's first FB login
        private void SetUpFirstLogin(FacebookLogInOutResult loginResult)
        {
            // Stores the date only on the first successful login; later logins see a non-default
            // date and skip this step.
            if (loginResult.success && !HasLoggedInBefore())
            {
                PlayerStatus.SetFirstFacebookLogin();
            }
        }

        /// <summary>
        /// Subscribed to the login service's logout event in Start; wraps its arguments into a
        /// result for logout listeners.
        /// </summary>
        void OnLogOutMethod(bool success, string message, Providers provider = Providers.Facebook)
        {
           _logOutEvent.Invoke(new FacebookLogInOutResult(success, message, provider));
        }

        //============================ Add/Remove Listeners =============================
        public void AddLogInListener(UnityAction<FacebookLogInOutResult> listener)
        {
            _logInEvent.AddListener(listener);
        }

        public void RemoveLogInListener(UnityAction<FacebookLogInOutResult> listener)
        {
            _logInEvent.RemoveListener(listener);
        }

        public void AddLogOutListener(UnityAction<FacebookLogInOutResult> listener)
        {
            _logOutEvent.AddListener(listener);
        }

        public void RemoveLogOutListener(UnityAction<FacebookLogInOutResult> listener)
        {
            _logOutEvent.RemoveListener(listener);
        }

        public void AddInviteListener(UnityAction<bool> listener)
        {
            _inviteEvent.AddListener(listener);
        }

        public void RemoveInviteListener(UnityAction<bool> listener)
        {
            _inviteEvent.RemoveListener(listener);
        }

        //============================ Login and Logout Methods =============================
        public void Login()
        {
            TPApp.Login.Login
                (delegate (bool result, string message, Providers provider)
                {
                    // SC changes are notified before the login listeners run.
                    PlayerStatus.NotifySCChanges();
                    _logInEvent.Invoke(new FacebookLogInOutResult(result, message, provider));
                }, Providers.Facebook);
        }

        public void Logout()
        {
            // No callback is passed, so logout results reach listeners only through
            // OnLogOutMethod.
            TPApp.Login.Logout(null, Providers.Facebook);
        }

        public bool IsLoggedIn()
        {
            return TPApp.Login.IsLoggedIntoSocial();
        }

        public bool HasLoggedInBefore()
        {
            var firstLoginDate = PlayerStatus.GetFirstFacebookLogin();
            // An unset first-login date reads as default(DateTime).
            return !firstLoginDate.Equals(default(DateTime));
        }

        public bool IsRewardedConnectionAvailable()
        {
            // True only when the player is logged out, is at or past the remote-config unlock
            // stage, and has never logged in before.
            return !IsLoggedIn() && PlayerStatus.GetCurrentStageIndex() >= Valroren.RemoteConfig.ValrorenEconomyRemoteConfig.GetFacebookConnectRewardRemoteConfig().unlockStageIndex && !HasLoggedInBefore();
        }

        public void RewardPlayerLogin()
        {
            // Grants the remote-config SC amount without checking IsRewardedConnectionAvailable,
            // so callers must check first.
            int reward = Valroren.RemoteConfig.ValrorenEconomyRemoteConfig.GetFacebookConnectRewardRemoteConfig().scReward;
            PlayerStatus.IncrementSC(reward, "Facebook Connect Reward");
        }

        //============================ Invite  =============================
        public void InviteFriends()
        {
            TPApp.Social.AppInvite
                ("https://invite.example/app"
                , "https://images.example/invite.jpg"
                , delegate (bool inviteSuccesful)
                {
                    _inviteEvent.Invoke(inviteSuccesful);
                });
        }

        public void ResetDidActivityInScreen()
        {
            _didActivityInScreen = false;
        }

        public void SetDidDoneActivityInScreen()
        {
            _didActivityInScreen = true;
        }

        public void SaveOpenedInviteFriends()
        {
            DateTime cDate = DateTime.Now;
            // Stored as midnight of today so that CanOpenInviteFriendsPopup compares whole days.
            PlayerStatus.SetLastFacebookInviteFriendsDate(new DateTime(cDate.Year, cDate.Month, cDate.Day));
        }

        public bool CanOpenInviteFriendsPopup()
        {
            if (TPApp.Social.IsAvailable)
            {
                List<TPSocialUser> askableFriends = instance.fbLivesController.GetAskForLivesAvailableFriends();
                // Goes on when no screen activity was flagged, or when every friend has already
                // been asked today. A null friends list does not count as empty.
                if (!_didActivityInScreen || (askableFriends != null && askableFriends.Count == 0))
                {
                    ResetDidActivityInScreen();
                    DateTime lastPopupDate = PlayerStatus.GetLastFacebookInviteFriendsDate();
                    DateTime cDate = DateTime.Now;
                    // Counts whole days since the last popup: a date saved yesterday gives 1 and
                    // returns true, while one saved today gives 0 and returns false.
                    return (new DateTime(cDate.Year, cDate.Month, cDate.Day) - lastPopupDate).Days > 0;
                }
            }

            return false;
        }

        public List<TPSocialUser> GetAllFriends()
        {
            if (!TPApp.Social.IsAvailable)
            {
                return null;
            }
            // Null while the service is unavailable; otherwise the service's cached friends.
            return TPApp.Social.CachedFriends;
		}

        //============================ Inherited =============================
        private void Awake()
        {
            Init();
            this.AddLogInListener(SetUpFirstLogin);
        }

        private void Start()
        {
            // Logout results arrive through this subscription, which OnDestroy removes.
            TPApp.Login.OnLogout += OnLogOutMethod;
            if (TPApp.Login.IsLoggedIntoSocial())
            {
                if (TPApp.Social.IsAvailable)
                {
                    // Prefetches here so that later reads of cached friends and requests have
                    // data.
                    TPApp.Social.FetchFriends(null);
                    TPApp.Social.FetchSocialRequests(null);
                }
                else
                {
                    FenleLix.LogError("FacebookManager: TPSocial not available! Could not pre-fetch data!");
                }
            }

        }

        private void OnDestroy()
        {
            // Removes both subscriptions so neither event calls into a destroyed component.
            this.RemoveLogInListener(SetUpFirstLogin);
			TPApp.Login.OnLogout -= OnLogOutMethod;
		}
    }
}
