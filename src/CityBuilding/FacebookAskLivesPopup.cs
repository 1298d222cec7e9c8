/*
 * Shows the player's friends as checkbox rows and asks the checked ones for lives through the
 * shared FacebookLivesController. Awake registers the friend-load, ask-result and invite
 * callbacks. Start calls LoadFriends, which locks the UI until OnFriendsLoaded rebuilds the rows
 * and unlocks it. AskForLives gathers the checked rows and hands them to the controller, whose
 * answer arrives in OnFriendsAsked. The rows and the select-all toggle keep each other in sync
 * through SelectAllFriends and SelectAllFriendsToggle, each guarded by a lock flag so neither
 * re-triggers the other.
 */
using System.Collections.Generic;
using Valroren;
using Valroren.ScreenFlow;
using Valroren.Social;
using UnityEngine;
using UnityEngine.UI;
using FendaDex;
using FendaDex.Social;

namespace CityBuilding
{
    public class FacebookAskLivesPopup : PopupBase
    {
        /// <summary>
        /// Set by OnErrorFlow just before the popup hides, so code that reads it after the popup
        /// closes can tell an error exit from a normal one.
        /// </summary>
        public bool closedWithError { get; private set; }
        public Toggle selectAllToggle;
        public GameObject friendsListGrid;
        public FacebookFriendCheckboxComponent facebookFriendCheckboxComponentPrefab;
        public Button askLivesButton;
        public Text noFriendsText;

        /// <summary>
        /// One row per friend from the last OnFriendsLoaded, in list order; null until the first
        /// load has arrived.
        /// </summary>
        List<FacebookFriendCheckboxComponent> _availableFriends;
        FacebookLivesController _livesController;
        /// <summary>
        /// True while SelectAllFriends writes selectAllToggle.isOn; SelectAllFriendsToggle skips
        /// its row loop while this is set, so a select-all change caused by a single row never
        /// pushes its value back onto every row.
        /// </summary>
        bool _singleCellToggleLocked = false;
        /// <summary>
        /// Recomputed from scratch on each UpdateAskButton call; true means no row is checked.
        /// </summary>
        bool _shouldBlockAskButton = true;

        /// <summary>
        /// Hides the ask button and locks the UI for the whole request; OnFriendsAsked unlocks it
        /// when the controller answers, while an unavailable social service unlocks at once and
        /// goes to the error flow.
        /// </summary>
        public void AskForLives()
        {

            askLivesButton.gameObject.SetActive(false);

            SetInteractable(false);

            TPApp.Audio.PlaySound("sfx_interface_generic_button", true);

            //asking requests
            if (TPApp.Social.IsAvailable)
            {
                FacebookManager.instance.SetDidDoneActivityInScreen();

                // Only checked rows are sent, in on-screen order; e.g. rows A, B, C with B
                // unchecked sends [A, C].
                List<TPSocialUser> selectedFriendsList = new List<TPSocialUser>();
                foreach (FacebookFriendCheckboxComponent comp in _availableFriends)
                {
                    if (comp.IsFriendSelected())
                    {
                        selectedFriendsList.Add(comp.GetFriend());
                    }
                }

                if (selectedFriendsList.Count > 0)
                {
                    _livesController.AskFriendsForLives(selectedFriendsList);
                }
            }
            else
            {
                SetInteractable(true);
                OnErrorFlow("player is not connected or not logged in");
            }
        }

        /// <summary>
        /// Shows the ask button and locks the UI; the controller reports back through
        /// OnFriendsLoaded, which unlocks it. OnInviteFlow also calls this after a successful
        /// invite.
        /// </summary>
        public void LoadFriends()
        {
            askLivesButton.gameObject.SetActive(true);

            SetInteractable(false);

            _livesController.LoadAskForLivesAvailableFriends();
        }



        /// <summary>
        /// The invite result comes back through OnInviteFlow, registered in Awake, which unlocks
        /// the UI again.
        /// </summary>
        public void InviteFriends()
        {
            TPApp.Audio.PlaySound("sfx_interface_generic_button", true);

            SetInteractable(false);

            if (TPApp.Social.IsAvailable)
            {
                FacebookManager.instance.SetDidDoneActivityInScreen();
                FacebookManager.instance.InviteFriends();
            }
            else
            {
                SetInteractable(true);
                OnErrorFlow("player is not connected or not logged in");
            }
        }

        /// <summary>
        /// Applies the select-all value to each row through SelectFriend, which sets that row's own
        /// lock so the rows do not call back into SelectAllFriends. The loop is skipped when no
        /// rows are loaded or while SelectAllFriends is the one changing the toggle; the ask button
        /// is refreshed in every case.
        /// </summary>
        public void SelectAllFriendsToggle(bool selectAll)
        {
            if (_availableFriends != null && !_singleCellToggleLocked)
            {
                TPApp.Audio.PlaySound("sfx_interface_generic_button", true);

                foreach (FacebookFriendCheckboxComponent comp in _availableFriends)
                {
                    comp.SelectFriend(selectAll);
                }
            }

            UpdateAskButton();
        }

        public void UpdateAskButton()
        {
            // Starts blocked and unblocks at the first checked row; with no rows, or none checked,
            // the button stays non-interactable.
            _shouldBlockAskButton = true;

            if (_availableFriends != null)
            {
                foreach(FacebookFriendCheckboxComponent comp in _availableFriends)
                {
                    if (comp.IsFriendSelected())
                    {
                        _shouldBlockAskButton = false;
                        break;
                    }
                }
            }

            if (_shouldBlockAskButton)
            {
                // Interactability goes through a CanvasGroup on the ask button's object, so that
                // object must carry one.
                askLivesButton.GetComponent<CanvasGroup>().interactable = false;
            }
            else
            {
                askLivesButton.GetComponent<CanvasGroup>().interactable = true;
            }
        }

        /// <summary>
        /// A row calls this when its toggle changes. The select-all toggle turns on only if every
        /// row is checked; the first unchecked row forces it off. E.g. unchecking one of three rows
        /// gives false; rechecking it passes select = true with all rows checked, so the toggle
        /// turns back on. The lock stays set for the whole method, so any resulting
        /// SelectAllFriendsToggle call leaves the rows alone.
        /// </summary>
        public void SelectAllFriends(bool select)
        {
            _singleCellToggleLocked = true;

            if (_availableFriends != null)
            {
                foreach (FacebookFriendCheckboxComponent comp in _availableFriends)
                {
                    if (!comp.IsFriendSelected())
                    {
                        selectAllToggle.isOn = false;
                        // Cleared before the early return as well, so the flag is never left set.
                        _singleCellToggleLocked = false;
                        return;
                    }
                }
            }

            selectAllToggle.isOn = select;

            _singleCellToggleLocked = false;
        }

        #region Listeners
        /// <summary>
        /// Called when the fetching friends list returns.
        /// </summary>
        void OnFriendsLoaded(List<TPSocialUser> friendsList = null)
        {
            // The old rows are destroyed before new ones are built, so a reload never duplicates
            // entries.
            if(_availableFriends != null && _availableFriends.Count > 0)
            {
                foreach (FacebookFriendCheckboxComponent comp in _availableFriends)
                {
                    comp.gameObject.SetActive(false);
                    TPApp.InstanceManager.DestroyImmediate(comp.gameObject);
                }
                _availableFriends.Clear();
            }

            // A null or empty result shows the no-friends text and hides the ask button and the
            // select-all toggle.
            if (friendsList == null || friendsList.Count == 0)
            {
                noFriendsText.gameObject.SetActive(true);
                askLivesButton.gameObject.SetActive(false);
                selectAllToggle.gameObject.SetActive(false);
            }
            else
            {
                noFriendsText.gameObject.SetActive(false);
                askLivesButton.gameObject.SetActive(true);
                selectAllToggle.gameObject.SetActive(true);

                if (_availableFriends == null)
                {
                    _availableFriends = new List<FacebookFriendCheckboxComponent>();
                }
                else
                {
                    _availableFriends.Clear();
                }

                for (int i = 0; i < friendsList.Count; i++)
                {
                    // Each row is parented under the grid and given this popup, so its toggle can
                    // call SelectAllFriends and UpdateAskButton.
                    FacebookFriendCheckboxComponent newFriendComp 
                        = TPApp.InstanceManager.InstantiateAs<FacebookFriendCheckboxComponent>(facebookFriendCheckboxComponentPrefab,
                                                                           friendsListGrid.transform, false);
                    newFriendComp.SetFriendData(friendsList[i]);
                    newFriendComp.SetFacebookAskLivesPopup(this);
                    _availableFriends.Add(newFriendComp);

                    FenleLix.Log(newFriendComp, newFriendComp);
                }
            }

            //always initialize with all friends selected
            SelectAllFriends(true);

            // Unlocks the UI that LoadFriends locked.
            SetInteractable(true);
        }

        /// <summary>
        /// The UI is unlocked first; success then closes the popup and failure goes to the error
        /// flow.
        /// </summary>
        void OnFriendsAsked(bool success)
        {
            SetInteractable(true);

            if (!success)
            {
                OnErrorFlow("player could not ask lives for friends!");
            }
            else
            {
                HidePopUp();
            }
        }

        /// <summary>
        /// Logs the message and opens the not-connected popup with a callback that reopens this
        /// ask-lives popup. It then marks closedWithError and hides this popup.
        /// </summary>
        void OnErrorFlow(string message = "player is not connected or not logged in")
        {
            FenleLix.LogError("FacebookAskLivesPopup: " + message);

            FacebookScreenFlow.instance.ShowFacebookNotConnectedPopup(delegate
            {
                FacebookScreenFlow.instance.ShowFacebookAskLivesPopup();
            });

            closedWithError = true;

            HidePopUp();
        }

        /// <summary>
        /// A successful invite fetches the friend list again; a failed one takes the error flow.
        /// </summary>
        void OnInviteFlow(bool success)
        {
            SetInteractable(true);

            if (success)
            {
                LoadFriends();
            }
            else
            {
                OnErrorFlow("could not invite friends!");
            }
        }
        #endregion

        /// <summary>
        /// false disables the popup's canvas group, the modal's button and back-key handling, and
        /// locks the screen with the waiting screen prefab; true reverses each step.
        /// </summary>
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
                TPTouchLocker.LockScreen(AppManager.instance.waitingScreenPrefab);
            }
        }

        /// <summary>
        /// Listeners are registered here, before Start runs LoadFriends, so the first load result
        /// has a receiver; OnDestroy undoes each registration.
        /// </summary>
        void Awake()
        {
            base.Awake();

            closedWithError = false;

            _livesController = FacebookManager.instance.fbLivesController;

            // Paired with RemoveCounterToReloadFriendsRequests in OnDestroy, so the two calls stay
            // balanced across the popup's life.
            _livesController.AddCounterToReloadFriendsRequests();

            //listeners for updating friends list and asking lives
            _livesController.AddLoadFriendsListener(OnFriendsLoaded);
            _livesController.AddAskFriendsListener(OnFriendsAsked);

            //since this get's called here, we don't have to worry of adding it when the UI is completely open
            FacebookManager.instance.AddInviteListener(OnInviteFlow);
        }

        void Start()
        {
            base.Start();

            //when this popup opens, we know for sure that we already have lives request permission so we can fetch the player's friends
            LoadFriends();
        }

        /// <summary>
        /// Undoes every registration made in Awake, then asks the controller to reload its cached
        /// friend list.
        /// </summary>
        void OnDestroy()
        {
            _livesController.RemoveCounterToReloadFriendsRequests();

            _livesController.RemoveLoadFriendsListener(OnFriendsLoaded);
            _livesController.RemoveAskFriendsListener(OnFriendsAsked);

            FacebookManager.instance.RemoveInviteListener(OnInviteFlow);

            _livesController.ReloadFriendsCachedList();
        }

        /// <summary>
        /// pauseStatus false means the app is resuming; the cached friend list is reloaded then.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            if (!pauseStatus)
            {
                _livesController.ReloadFriendsCachedList();
            }
        }
    }
}
