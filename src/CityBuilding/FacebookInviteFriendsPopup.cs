/*
 * Starts a friend invite through FacebookManager and waits for its result. Start registers
 * OnInviteFinished and records that the popup was opened; OnDestroy removes the listener through
 * the local Destroy method. _triedToInvite blocks repeat presses while an invite is pending, and
 * SetInteractable locks the UI for the same span.
 */
using CityBuilding;
using Valroren.Analytics;
using Valroren.ScreenFlow;
using FendaDex;
using UnityEngine.UI;

namespace CityBuilding
{
    public class FacebookInviteFriendsPopup : PopupBase
    {
        //-----------------------------------------------------------------------------------------
        #region Public Variables

        public bool triedToInvite
        {
            get { return _triedToInvite; }
        }

        /// <summary>
        /// Ignored while an invite is pending. Without the social service the UI is unlocked and
        /// the popup closes instead.
        /// </summary>
        public void InviteFriends()
        {
            if (!_triedToInvite)
            {
                _triedToInvite = true;

                SetInteractable(false);

                if (TPApp.Social.IsAvailable)
                {
                    Valroren.Social.FacebookManager.instance.InviteFriends();
                }
                else
                {
                    SetInteractable(true);

                    HidePopUp();
                }
            }
        }

        #endregion
        #region Private Variables

        /// <summary>
        /// Set when an invite starts and cleared only by OnInviteFinished.
        /// </summary>
        bool _triedToInvite;

        #endregion

        //-----------------------------------------------------------------------------------------
        #region Private Methods

        void OnInviteFinished(bool inviteSuccesful)
        {
            // Cleared before anything else, so a failed invite leaves the popup open and ready for
            // another try; only success closes it.
            _triedToInvite = false;

            SetInteractable(true);

            if (inviteSuccesful)
            {
                HidePopUp();
            }
        }

        void SetInteractable(bool isInteractable)
        {
            _popupCanvasGroup.interactable = isInteractable;
            modal.GetComponent<Button>().interactable = isInteractable;

            TPBackKeyManager.EnableHandleBackKey(isInteractable);

            if (isInteractable)
            {
                TPTouchLocker.UnlockScreen();
            }
            else
            {
                TPTouchLocker.LockScreen(Valroren.AppManager.instance.waitingScreenPrefab);
            }
        }

        /// <summary>
        /// new hides the base Start, and base.Start is still called first.
        /// </summary>
        new void Start()
        {
            base.Start();

            Valroren.Social.FacebookManager.instance.AddInviteListener(OnInviteFinished);
            Valroren.Social.FacebookManager.instance.SaveOpenedInviteFriends();
        }

        void Destroy()
        {
            Valroren.Social.FacebookManager.instance.RemoveInviteListener(OnInviteFinished);
        }

        /// <summary>
        /// Calls this class's own Destroy method, not UnityEngine.Object.Destroy, to drop the
        /// invite listener.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            Destroy();
        }

        #endregion
    }
}
