/*
 * Opens the Facebook-related popups through ScreenManager and attaches per-popup behavior. A
 * single MonoBehaviour is reached through a static property that creates a host GameObject on
 * first access. Awake then registers the component through the setter, which refuses a second
 * assignment. Each Show method asks ScreenManager for a popup by string ID, asserts it exists and
 * attaches handlers, such as hiding on cancel, filling the coin amount on show or running a
 * caller's action on hide.
 */
using System;
using I2.Loc;
using CityBuilding;
using Valroren.Social;
using FendaDex;
using UnityEngine;
using Valroren.RemoteConfig;

namespace Valroren.ScreenFlow
{
    public class FacebookScreenFlow : MonoBehaviour
    {
        private static FacebookScreenFlow _instance;

        public const string FB_CONNECT_REWARD_POPUP_ID = "fbConnectRewardPopup";
        public const string FB_CONNECT_REWARD_FEEDBACK_POPUP_ID = "fbConnectRewardFeedbackPopup";
        public const string FB_NOT_CONNECTED_POPUP_ID = "fbNotConnectedPopup";
        public const string FB_INVITE_FRIENDS_POPUP_ID = "fbInviteFriendsPopup";
        public const string FB_LIVES_INBOX_POPUP_ID = "fbLivesInboxPopup";
        public const string FB_ASK_LIVES_POPUP_ID = "fbAskLivesPopup";
        public const string FB_LIVES_OVERFLOW_BANNER_ID = "fbLivesOverflowBanner";

        public static FacebookScreenFlow instance
        {
            get
            {
                // Unity runs Awake during AddComponent, so the setter sees _instance still null
                // and registers this component before the getter assigns the same reference.
                if (_instance == null)
                {
                    GameObject obj = new GameObject("FacebookScreenFlow");
                    _instance = obj.AddComponent<FacebookScreenFlow>();
                    FenleLix.Assert(_instance != null, "FacebookScreenFlow: is null!");
                }
                return _instance;
            }
            set
            {
                // A second component leaves the first one registered; the newer one is not
                // destroyed, and only an error is logged.
                if (_instance != null)
                {
                    FenleLix.LogError("FacebookScreenFlow: Should not create another instance");
                    return;
                }
                _instance = value;
            }
        }

        /// <summary>
        /// Returns the popup so callers can add their own handlers; this method only makes cancel
        /// hide it.
        /// </summary>
        public FacebookConnectRewardPopup ShowFacebookConnectRewardPopup()
        {
            var popup = ScreenManager.instance.ShowPopup<FacebookConnectRewardPopup>(FB_CONNECT_REWARD_POPUP_ID);
            FenleLix.Assert(popup != null, "FacebookScreenFlow: facebook Connect Reward popup is null!");
            popup.OnCancel += () => popup.Hide();
            return popup;
        }

        public TPScreenBase ShowFacebookConnectRewardFeedbackPopup()
        {
            TPScreenBase popup = ScreenManager.instance.ShowPopup(FB_CONNECT_REWARD_FEEDBACK_POPUP_ID);
            FenleLix.Assert(popup != null, "MapScreenFlowController: could not instantiate facebookConnectRewardFeedbackPopup!");
            // The coin text is filled when the popup shows, not when it is created, and the reward
            // is read from remote config each time. A popup without a LocalizationParamsManager
            // child shows without the parameter set.
            popup.OnShow += () =>
            {
                var localizer = popup.GetComponentInChildren<LocalizationParamsManager>();
                if (localizer != null)
                {
                    localizer.SetParameterValue("coins", ValrorenEconomyRemoteConfig.GetFacebookConnectRewardRemoteConfig().scReward.ToString());
                }
            };
            return popup;
        }

        /// <summary>
        /// hidingAction may be null, and the check runs at hide time, so the callback runs on each
        /// hide event when one is given.
        /// </summary>
        public TPScreenBase ShowFacebookNotConnectedPopup(Action hidingAction = null)
        {
            TPScreenBase popup = ScreenManager.instance.ShowPopup(FB_NOT_CONNECTED_POPUP_ID);
            FenleLix.Assert(popup != null, "FacebookScreenFlow: facebook Not Connected popup is null!");
            popup.OnHide += () =>
            {
                if (hidingAction != null)
                {
                    hidingAction();
                }
            };
            return popup;
        }

        /// <summary>
        /// Returned without extra handlers, so callers wire the popup's events themselves.
        /// </summary>
        public FacebookAskLivesPopup ShowFacebookAskLivesPopup()
        {
            var popup = ScreenManager.instance.ShowPopup<FacebookAskLivesPopup>(FB_ASK_LIVES_POPUP_ID);
            FenleLix.Assert(popup != null, "FacebookScreenFlow: facebook Ask Lives popup is null!");
            return popup;
        }

        public FacebookLivesInboxPopup ShowFacebookLivesInboxPopup()
        {
            var popup = ScreenManager.instance.ShowPopup<FacebookLivesInboxPopup>(FB_LIVES_INBOX_POPUP_ID);
            FenleLix.Assert(popup != null, "FacebookScreenFlow: facebook Lives Inbox popup is null!");
            return popup;
        }

        /// <summary>
        /// Shown through the same popup path as the other Facebook screens, with no handlers
        /// attached.
        /// </summary>
        public TPScreenBase ShowFacebookLivesOverflowBanner()
        {
            TPScreenBase facebookLivesOverflowBanner = ScreenManager.instance.ShowPopup(FB_LIVES_OVERFLOW_BANNER_ID);
            FenleLix.Assert(facebookLivesOverflowBanner != null, "FacebookScreenFlow: facebook Lives Overflow banner is null!");
            return facebookLivesOverflowBanner;
        }

        private void Init()
        {
            instance = this;
        }

        void Awake()
        {
            Init();
        }
    }
}
