/*
 * Shows the count of pending lives requests on a button that opens the inbox popup. Awake
 * registers the login, logout and request-fetch listeners. If the player is already logged in it
 * fetches at once; otherwise it hides the counter and disables the button. Fetch results update
 * the badge and button only while logged in. A login triggers a fresh fetch, a logout hides and
 * disables again, and OnDestroy removes all three listeners.
 */
using System.Collections.Generic;
using Valroren.ScreenFlow;
using Valroren.SocialTemp;
using UnityEngine;
using UnityEngine.UI;
using FendaDex;
using FendaDex.Social;

namespace Valroren.Social
{
    [RequireComponent(typeof(Button))]
    public class FacebookInboxButton : MonoBehaviour
    {
        //-----------------------------------------------------------------------------------------
        #region Public Variables

        public Button button;
        public GameObject inboxCounterHolder;
        public Text inboxText;

        #endregion
        //-----------------------------------------------------------------------------------------
        #region Private Variables

        FacebookLivesController _livesController;

        #endregion

        //-----------------------------------------------------------------------------------------
        #region Public Methods

        public void CheckRequests()
        {
            // Lets other code refresh the badge; nothing is fetched while logged out, and the
            // result arrives in OnRequestsFetched.
            if (FacebookManager.instance.IsLoggedIn())
            {
                _livesController.LoadLivesRequests();
            }
        }

        #endregion

        //-----------------------------------------------------------------------------------------
        #region Private Methods

        void OnRequestsFetched(List<TPSocialRequest> currentRequests)
        {
            // Results that arrive after a logout are ignored, leaving the state set by
            // OnLogOutFinished.
            if (FacebookManager.instance.IsLoggedIn())
            {
                // E.g. three requests show "3" and enable the button; a null or empty list hides
                // the counter and disables the button.
                if (currentRequests == null || currentRequests.Count <= 0)
                {
                    inboxCounterHolder.SetActive(false);

                    button.interactable = false;
                }
                else
                {
                    inboxText.text = currentRequests.Count.ToString();
                    inboxCounterHolder.SetActive(true);

                    button.interactable = true;
                }
            }
        }

        void OnLogInFinished(FacebookLogInOutResult result)
        {
            if (result.success)
            {
                // The counter stays hidden until the fetch below reports a count, and an empty
                // result then disables the button again.
                inboxCounterHolder.SetActive(false);
                button.interactable = true;

                _livesController.LoadLivesRequests();
            }
        }
        
        void OnLogOutFinished(FacebookLogInOutResult result)
        {
            if (result.success)
            {
                inboxCounterHolder.SetActive(false);
                button.interactable = false;
            }
        }
        
        void Awake()
        {
            FacebookManager.instance.AddLogInListener(OnLogInFinished);
            FacebookManager.instance.AddLogOutListener(OnLogOutFinished);

            _livesController = FacebookManager.instance.fbLivesController;
            _livesController.AddLoadFriendsRequestsListener(OnRequestsFetched);

            if (FacebookManager.instance.IsLoggedIn())
            {
                _livesController.LoadLivesRequests();
            }
            else
            {
                inboxCounterHolder.SetActive(false);
                button.interactable = false;
            }
        }

        void Start()
        {
            // A click opens the inbox popup, which loads its own request list in its Start.
            button.onClick.AddListener(delegate
            {
                FacebookScreenFlow.instance.ShowFacebookLivesInboxPopup();
            });
        }

        private void OnDestroy()
        {
            _livesController.RemoveLoadFriendsRequestsListener(OnRequestsFetched);

            FacebookManager.instance.RemoveLogInListener(OnLogInFinished);
            FacebookManager.instance.RemoveLogOutListener(OnLogOutFinished);
        }
        #endregion
    }
}
