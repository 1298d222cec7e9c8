/*
 * Offers a reward for connecting to Facebook. Start shows the reward amount and appends an
 * OnConfirm handler that locks the screen, registers OnLogInFinished and starts the login.
 * OnLogInFinished unlocks and closes the popup, then either grants the reward and shows feedback
 * or offers a retry. Confirm and Cancel share _doOnce, so only the first of the two to be called
 * has any effect.
 */
using System;
using Valroren.ScreenFlow;
using Valroren.SocialTemp;
using FendaDex;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using I2.Loc;
using Valroren.RemoteConfig;

namespace Valroren.Social
{
    public class FacebookConnectRewardPopup : PopupBase
    {
        //-----------------------------------------------------------------------------------------
        #region Public Variables
        
        [Header("Facebook Popup")]
        public Action OnConfirm;
        public Action OnCancel;

        public bool confirmed
        {
            get { return _confirmed; }
        }
        
        #endregion

        //-----------------------------------------------------------------------------------------
        #region Public Methods

        public Text rewardValueText;
        /// <summary>
        /// The login starts only if Start has already run, because Start is where the login handler
        /// is added to OnConfirm.
        /// </summary>
        public void Confirm()
        {
            if (!_doOnce)
            {
                _doOnce = true;
                _confirmed = true;

                if (OnConfirm != null)
                {
                    OnConfirm();
                }
            }
        }

        public void Cancel()
        {
            if (!_doOnce)
            {
                _doOnce = true;

                if (OnCancel != null)
                {
                    OnCancel();
                }
            }
        }

        #endregion

        //-----------------------------------------------------------------------------------------
        #region Private Variables

        bool _doOnce;
        /// <summary>
        /// True only after Confirm passed the _doOnce check.
        /// </summary>
        bool _confirmed;

        #endregion

        //-----------------------------------------------------------------------------------------
        #region Private Methods

        void OnLogInFinished(FacebookLogInOutResult result)
        {
            // The screen locked by the OnConfirm handler is unlocked before either outcome is
            // shown.
            TPTouchLocker.UnlockScreen();

            HidePopUp();

            if (!result.success)
            {
                FenleLix.Log("FacebookConnectRewardPopup: facebook login failed - " + result.message);
                
                // The not-connected popup's callback reopens the connect reward, so the player can
                // try again.
                FacebookScreenFlow.instance.ShowFacebookNotConnectedPopup(delegate
                {
                    CityBuilding.ScreenFlow.MapScreenFlowController.Instance.ShowFacebookConnectReward();
                });
            }
            else
            {
                FacebookManager.instance.RewardPlayerLogin();
                FacebookScreenFlow.instance.ShowFacebookConnectRewardFeedbackPopup();
            }
        }
        
        void Start()
        {
            base.Start();

            // E.g. an scReward of 50 shows "+ 50".
            rewardValueText.text = "+ " + Valroren.RemoteConfig.ValrorenEconomyRemoteConfig.GetFacebookConnectRewardRemoteConfig().scReward;

            OnConfirm += delegate
            {
                TPTouchLocker.LockScreen(AppManager.instance.waitingScreenPrefab);

                FacebookManager.instance.AddLogInListener(OnLogInFinished);
                FacebookManager.instance.Login();
            };
        }

        private void OnDestroy()
        {
            FacebookManager.instance.RemoveLogInListener(OnLogInFinished);
        }

        #endregion
    }
}
