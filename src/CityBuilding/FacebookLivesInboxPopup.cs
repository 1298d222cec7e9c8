/*
 * Shows the player's pending lives requests, one row per request, and resolves them through the
 * shared FacebookLivesController. Awake registers the fetch, solve and invite callbacks; Start
 * calls LoadLivesRequests, which locks the UI until OnRequestsFetched adds rows and unlocks it.
 * Accepting one or all requests locks the UI and calls SolveRequests. OnRequestsSolved then
 * removes the rows for solved ids and, depending on the status, reloads the list or takes the
 * error flow. Rows live in _requestItems, keyed by request id, so repeated fetches only add
 * requests not yet shown.
 */
using System.Collections.Generic;
using CityBuilding;
using Valroren.Analytics;
using Valroren.ScreenFlow;
using Valroren.Social;
using FendaDex.Social;
using UnityEngine;
using UnityEngine.UI;
using FendaDex;
using Object = System.Object;

namespace CityBuilding
{
    public class FacebookLivesInboxPopup : PopupBase
    {
        //-----------------------------------------------------------------------------------------
        #region Public Variables

        public bool triedToInvite { get; private set; }

        /// <summary>
        /// Set by OnErrorFlow just before the popup hides.
        /// </summary>
        public bool closedWithError { get; private set; }

        public FacebookLivesRequestComponent livesRequestComponentPrefab;
        public Button acceptAllButton;
        public Transform requestLists;

        #endregion
        #region Private Variables

        /// <summary>
        /// Maps each request id to its row. Created on the first fetch; entries are removed only in
        /// DeleteRequestComponents.
        /// </summary>
        Dictionary<string, FacebookLivesRequestComponent> _requestItems;

        FacebookLivesController _livesController;

        #endregion
        //-----------------------------------------------------------------------------------------
        #region Public Methods

        public void InviteFriends()
        {
            // triedToInvite is set here and never cleared in this class, so at most one invite
            // runs per popup instance; OnInviteFlow unlocks the UI when the result arrives.
            if (!triedToInvite)
            {
                triedToInvite = true;

                SetInteractable(false);
                FacebookManager.instance.SetDidDoneActivityInScreen();

                if (TPApp.Social.IsAvailable)
                {
                    FacebookManager.instance.InviteFriends();
                }
                else
                {
                    SetInteractable(true);
                    OnErrorFlow();
                }
            }
        }

        /// <summary>
        /// Sends the controller's cached request list, not the rows on screen; the result arrives
        /// in OnRequestsSolved.
        /// </summary>
        public void AcceptAllRequests()
        {
            SetInteractable(false);
            FacebookManager.instance.SetDidDoneActivityInScreen();

            if (TPApp.Social.IsAvailable)
            {
                _livesController.SolveRequests(_livesController.GetCachedLivesRequests());
            }
            else
            {
                SetInteractable(true);
                OnErrorFlow();
            }
        }

        /// <summary>
        /// A row's accept button calls this. The request is wrapped in a one-item list, so single
        /// and bulk accepts share the same SolveRequests path.
        /// </summary>
        public void AcceptRequest(TPSocialRequest request)
        {
            SetInteractable(false);

            if (TPApp.Social.IsAvailable)
            {
                List<TPSocialRequest> requestList = new List<TPSocialRequest>(1);
                requestList.Add(request);
                _livesController.SolveRequests(requestList);
            }
            else
            {
                SetInteractable(true);
                OnErrorFlow();
            }
        }

        /// <summary>
        /// Public because rows call it too. false disables the popup's canvas group, the modal
        /// button and back-key handling, and locks the screen with the waiting screen prefab; true
        /// reverses each step.
        /// </summary>
        public void SetInteractable(bool isInteractable)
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

        #endregion

        //-----------------------------------------------------------------------------------------
        #region Private Methods

        void OnRequestsFetched(List<TPSocialRequest> currentRequests)
        {
            // Created on the first fetch; 8 is only the initial capacity, and the dictionary grows
            // past it.
            if (_requestItems == null)
            {
                _requestItems = new Dictionary<string, FacebookLivesRequestComponent>(8);
            }

            if (currentRequests != null)
            {
                foreach (TPSocialRequest request in currentRequests)
                {
                    // Requests already shown are skipped, so a reload adds rows only for new ids
                    // and keeps the existing ones; e.g. shown {a, b} and fetched [b, c] adds a row
                    // only for c.
                    if (!_requestItems.ContainsKey(request.requestId))
                    {
                        FacebookLivesRequestComponent newComponent =
                            TPApp.InstanceManager.InstantiateAs<FacebookLivesRequestComponent>(
                                livesRequestComponentPrefab, requestLists, false);
                        newComponent.InitRequest(request, this);
                        _requestItems.Add(request.requestId, newComponent);
                    }
                }
            }

            // Accept-all is disabled when no rows remain.
            if (_requestItems.Count <= 0)
            {
                acceptAllButton.interactable = false;
            }

            // Unlocks the UI locked by LoadLivesRequests or by an accept.
            SetInteractable(true);
        }

        /// <summary>
        /// Rows for solved ids are removed before the status is handled, so even a failed or
        /// overflowing solve drops the requests the controller reports as solved.
        /// </summary>
        void OnRequestsSolved(FacebookLivesController.LivesRequestStatusPriority resultStatus, List<string> solvedRequestsIds)
        {
            if (solvedRequestsIds != null && solvedRequestsIds.Count > 0)
            {
                //this will destroy request components and remove them from dictionary
                DeleteRequestComponents(solvedRequestsIds);
            }

            switch(resultStatus)
            {
                case FacebookLivesController.LivesRequestStatusPriority.CONNECTION_FAILED:
                    SetInteractable(true);
                    OnErrorFlow("solved requests did not work");
                    break;

                // A banner is shown and the list reloads; requests not solved keep their rows,
                // since only solved ids were deleted.
                case FacebookLivesController.LivesRequestStatusPriority.LIVES_OVERFLOW:
                    FacebookScreenFlow.instance.ShowFacebookLivesOverflowBanner();
                    LoadLivesRequests();
                    break;

                //if all deleted with success, then we will reload request list and, if it empties, then we close the popup
                case FacebookLivesController.LivesRequestStatusPriority.REQUEST_SUCCEEDED:
                    LoadLivesRequests();
                    break;

                // Any status not handled above is treated as an error and closes the popup.
                default:
                    OnErrorFlow("not expected result status - " + resultStatus);
                    break;
            }
        }

        /// <summary>
        /// Logs the message and opens the not-connected popup with a callback that reopens this
        /// inbox. It then marks closedWithError and hides this popup.
        /// </summary>
        void OnErrorFlow(string message = "player is not connected or not logged in")
        {
            FenleLix.LogError("FacebookLivesInboxPopup: "+ message);

            FacebookScreenFlow.instance.ShowFacebookNotConnectedPopup(delegate
            {
                FacebookScreenFlow.instance.ShowFacebookLivesInboxPopup();
            });

            closedWithError = true;

            HidePopUp();
        }

        /// <summary>
        /// Success only unlocks the UI; the popup stays open.
        /// </summary>
        void OnInviteFlow(bool success)
        {
            SetInteractable(true);

            if (!success)
            {
                OnErrorFlow("could not invite friends!");
            }
        }

        /// <summary>
        /// The UI stays locked until OnRequestsFetched runs.
        /// </summary>
        void LoadLivesRequests()
        {
            SetInteractable(false);

            //fetch users that played this level from facebook and are part of the game progression
            _livesController.LoadLivesRequests();
        }

        /// <summary>
        /// Each id must be a key in _requestItems, because the dictionary indexer throws on a
        /// missing key.
        /// </summary>
        void DeleteRequestComponents(List<string> requestIdList)
        {
            FenleLix.Assert(requestIdList != null, "FacebookLivesInboxPopup: list of request ids is null!");
            FenleLix.Assert(_requestItems != null, "FacebookLivesInboxPopup: list of instantiated requests is null");

            foreach (string requestId in requestIdList)
            {
                _requestItems[requestId].gameObject.SetActive(false);
                TPApp.InstanceManager.Destroy(_requestItems[requestId].gameObject);
                _requestItems.Remove(requestId);
            }
        }

        /// <summary>
        /// Listeners are registered here, before Start's first load, and OnDestroy removes each of
        /// them.
        /// </summary>
        void Awake()
        {
            base.Awake();

            _livesController = FacebookManager.instance.fbLivesController;
            _livesController.AddLoadFriendsRequestsListener(OnRequestsFetched);
            _livesController.AddSolveFriendsRequestsListener(OnRequestsSolved);

            //since this get's called here, we don't have to worry of adding it when the UI is completely open
            FacebookManager.instance.AddInviteListener(OnInviteFlow);
        }

        void Start()
        {
            base.Start();

            //we already know for sure that the player has connected before this popup opens
            LoadLivesRequests();
        }

        /// <summary>
        /// Back-key handling is switched back on in case the popup is destroyed while
        /// SetInteractable(false) had it off.
        /// </summary>
        void OnDestroy()
        {
            _livesController.RemoveLoadFriendsRequestsListener(OnRequestsFetched);
            _livesController.RemoveSolveFriendsRequestsListener(OnRequestsSolved);

            FacebookManager.instance.RemoveInviteListener(OnInviteFlow);

            TPBackKeyManager.EnableHandleBackKey(true);
        }

        #endregion
    }
}
