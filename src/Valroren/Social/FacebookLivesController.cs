/*
 * Manages lives traded with social friends: which friends can still be asked for lives today,
 * which incoming lives requests are pending, and answering them. Results reach callers only
 * through four UnityEvents, so callers subscribe with the Add*Listener methods before they trigger
 * a Load*, Ask* or Solve* call. Friends already asked are persisted as one timestamped string, and
 * that list is cleared once the saved date is before today. A timer set for the next local
 * midnight reloads that state, unless callers hold the reload counter, in which case the reload
 * waits until the counter is released. Awake must run first, since it creates the events and the
 * timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Match3;
using FendaDex;
using FendaDex.Social;
using UnityEngine;
using UnityEngine.Events;

namespace Valroren.Social
{
    public class FacebookLivesController : MonoBehaviour
    {
        /// <summary>
        /// The members are ordered by priority. HandleLivesRequest and SolveRequests only ever move
        /// a status to a later member, so a failed call (CONNECTION_FAILED) outranks an overflow,
        /// and an overflow outranks plain success.
        /// </summary>
        public enum LivesRequestStatusPriority
        {
            WAITING,
            REQUEST_SUCCEEDED,
            LIVES_OVERFLOW,
            CONNECTION_FAILED
        }

        //============================ Variables =============================
        public const char DATE_TIME_SEPARATOR = '=';
        /// <summary>
        /// Separates the friend IDs in the persisted string; DATE_TIME_SEPARATOR splits off the
        /// leading timestamp, e.g. "&lt;timestamp&gt;=id1,id2".
        /// </summary>
        public const char FACEBOOK_USER_ID_SEPARATOR = ',';

        /// <summary>
        /// IDs of friends asked for lives since the stored date. UpdateAskForLivesFriends fills
        /// this list, and it must be non-null before SaveAskedFriends runs.
        /// </summary>
        private List<string> _askedFriendIDs;
        /// <summary>
        /// Deduplicated requests rebuilt by GetAvailableFriendsLivesRequests and handed out by
        /// GetCachedLivesRequests; null until the first rebuild.
        /// </summary>
        private List<TPSocialRequest> _friendsLivesRequests;

        private UnityEvent<List<TPSocialUser>> _loadFriendsAskForLivesEvent;
        private UnityEvent<List<TPSocialRequest>> _loadFriendsLivesRequestsEvent;
        private UnityEvent<LivesRequestStatusPriority, List<string>> _solveFriendsLivesRequestsEvent;
        private UnityEvent<bool> _askFriendsEvent;

        /// <summary>
        /// While this is above zero, the midnight reload is postponed and
        /// _needReloadFriendsRequests is set instead; RemoveCounterToReloadFriendsRequests runs the
        /// postponed reload.
        /// </summary>
        private int _lockReloadFriendsRequestsCounter;
        private bool _needReloadFriendsRequests;

        /// <summary>
        /// Handle of the pending midnight timer. ReloadFriendsRequests kills it before scheduling
        /// the next one, so Init must create it first.
        /// </summary>
        TPStopWatch _tpStopWatch;

        /// <summary>
        /// Static, so one lock guards the pending-call countdown for every instance and every
        /// SolveRequests call.
        /// </summary>
        private static System.Object lockObj = new System.Object();

        //============================ Events =============================
        [Serializable]
        private class FacebookLivesControllerLoadFriendsEvent : UnityEvent<List<TPSocialUser>> { }

        /// <summary>
        /// Concrete event types that Init instantiates; each fixes the argument types for one group
        /// of listeners.
        /// </summary>
        [Serializable]
        private class FacebookLivesControllerAskFriendsEvent : UnityEvent<bool> { }

        [Serializable]
        private class FacebookLivesControllerLoadRequestsEvent : UnityEvent<List<TPSocialRequest>> { }

        [Serializable]
        private class FacebookLivesControllerSolveRequestsEvent : UnityEvent<LivesRequestStatusPriority, List<string>> { }

        //============================ Methods =============================
        public static bool AreRequestsRepeated(TPSocialRequest req1, TPSocialRequest req2)
        {
            // Two requests count as repeats when sender, recipient, linked object and type all
            // match. requestId is not compared, so separate entries for the same ask are caught.
            // Both from and to are dereferenced, so both must be set.
            return req1.from.Id.Equals(req2.from.Id)
                && req1.to.Id.Equals(req2.to.Id)
                && req1.objectId.Equals(req2.objectId)
                && req1.requestType.Equals(req2.requestType);
        }

        //Request friends that do not have any friend request outstanding
        public void LoadAskForLivesAvailableFriends()
        {
            // Listeners receive null when the social service is unavailable;
            // GetAskForLivesAvailableFriends can also yield null when there are no friends.
            if (!TPApp.Social.IsAvailable)
            {
                _loadFriendsAskForLivesEvent.Invoke(null);
                return;
            }

            // The fetched list is not used directly: the callback builds its result from the
            // manager's cached friends minus today's asked IDs.
            TPApp.Social.FetchFriends
                (delegate (List<TPSocialUser> friends)
                {
                    _loadFriendsAskForLivesEvent.Invoke(GetAskForLivesAvailableFriends());
                });
        }

        public void LoadLivesRequests()
        {
            if (!TPApp.Social.IsAvailable)
            {
                _loadFriendsLivesRequestsEvent.Invoke(null);
                return;
            }

            // The dictionary passed in is not used; GetAvailableFriendsLivesRequests reads
            // TPApp.Social.CachedRequests and also deletes duplicates.
            TPApp.Social.FetchSocialRequests
                (delegate (Dictionary<TPSocialRequest.RequestType, List<TPSocialRequest>> requests)
                {
                    _loadFriendsLivesRequestsEvent.Invoke(GetAvailableFriendsLivesRequests());
                });
        }

        /// <summary>
        /// Returns the list from the last rebuild without fetching anything; it is null before any
        /// rebuild.
        /// </summary>
        public List<TPSocialRequest> GetCachedLivesRequests()
        {
            return _friendsLivesRequests;
        }

        /// <summary>
        /// Splits the requests by type and makes one service call per non-empty group, then raises
        /// the solve event once, after every started call has reported back. ASKFOR requests are
        /// answered by sending lives, and SEND requests are claimed and add lives locally.
        /// </summary>
        public void SolveRequests(List<TPSocialRequest> requests)
        {
            var requestStatus = LivesRequestStatusPriority.WAITING;
            var succeededIds = new List<string>(10);
            var sendRequests = new List<TPSocialRequest>(5);
            var claimRequests = new List<TPSocialRequest>(5);
            foreach (var request in requests)
            {
                switch (request.requestType)
                {
                    case TPSocialRequest.RequestType.ASKFOR:
                        sendRequests.Add(request);
                        break;
                    case TPSocialRequest.RequestType.SEND:
                        // Once the cap is reached, later SEND requests are skipped and stay
                        // unclaimed. Example: with 3 lives and MAX_LIVES 5, three SENDs give 0+3
                        // and 1+3, which pass, then 2+3 reaches 5, so two requests are claimed and
                        // the status becomes LIVES_OVERFLOW.
                        if (requestStatus != LivesRequestStatusPriority.LIVES_OVERFLOW)
                        {
                            if ((claimRequests.Count + Match3.LivesManager.instance.CurrentLives) >= PlayerStatus.MAX_LIVES)
                            {
                                requestStatus = LivesRequestStatusPriority.LIVES_OVERFLOW;
                            }
                            else
                            {
                                claimRequests.Add(request);
                            }
                        }
                        break;
                    default:
                        FenleLix.LogError("FacebookLivesController: unexpected request type - " + request);
                        break;
                }
            }

            // One pending callback per non-empty group, so the value is 0, 1 or 2. The callbacks
            // below capture these locals, so the ref parameters of HandleLivesRequest update the
            // same shared variables from both callbacks.
            int requestsLeft = (claimRequests.Count <= 0 ? 0 : 1) + (sendRequests.Count <= 0 ? 0 : 1);
            // With nothing to send, as with an empty input or only skipped SENDs, the event is
            // raised at once with an empty ID list.
            if (requestsLeft == 0)
            {
                if (requestStatus == LivesRequestStatusPriority.LIVES_OVERFLOW)
                {
                    RequestResolveCallback(LivesRequestStatusPriority.LIVES_OVERFLOW, succeededIds);
                }
                else
                {
                    RequestResolveCallback(LivesRequestStatusPriority.REQUEST_SUCCEEDED, succeededIds);
                }

                return;
            }

            if (claimRequests.Count > 0)
            {
                // On success, lives grow by the number of claimed requests. The status and IDs go
                // through HandleLivesRequest whether or not the claim succeeded.
                TPApp.Social.ClaimGift
                    ( claimRequests
                    , delegate (bool success)
                    {
                        var ids = claimRequests.Select(delegate (TPSocialRequest requestItem)
                            {
                                return requestItem.requestId;
                            }).ToList();
                        if (success)
                        {
                            Match3.LivesManager.instance.IncreaseLives(ids.Count, "facebook_more_lives", 0f);
                        }

                        HandleLivesRequest(success, ids, ref requestsLeft, ref requestStatus, ref succeededIds);
                    });
            }

            if (sendRequests.Count > 0)
            {
                // The localized text has its {$PLAYER_NAME} placeholder replaced with the
                // logged-in user's name.
                string description = I2.Loc.LocalizationManager.GetTermTranslation("facebook_api_send_description");
                description = description.Replace("{$PLAYER_NAME}", TPApp.Login.LoggedUser.Name);

                string title = I2.Loc.LocalizationManager.GetTermTranslation("facebook_api_send_title");
                TPApp.Social.AcceptSolicitation
                    ( sendRequests
                    , description
                    , "FACEBOOK_OBJECT_ID"
                    , string.Empty
                    , title
                    , delegate (bool success)
                    {
                        var ids = sendRequests.Select(delegate (TPSocialRequest requestItem)
                        {
                            return requestItem.requestId;
                        }).ToList();

                        HandleLivesRequest(success, ids, ref requestsLeft, ref requestStatus, ref succeededIds);
                    });
            }
        }

        /// <summary>
        /// On success, the friends are added to today's asked list, which hides them from
        /// GetAskForLivesAvailableFriends until the saved date is older than today. The ask event
        /// fires whether or not the request succeeded.
        /// </summary>
        public void AskFriendsForLives(List<TPSocialUser> friends, Action<bool> callback = null)
        {
            string message = I2.Loc.LocalizationManager.GetTermTranslation("facebook_api_request_description");
            message = message.Replace("{$PLAYER_NAME}", TPApp.Login.LoggedUser.Name);
            string title = I2.Loc.LocalizationManager.GetTermTranslation("facebook_api_request_title");
            TPApp.Social.AskForGiftToUser
                (message
                , "FACEBOOK_OBJECT_ID"
                , string.Empty
                , title
                , friends
                , delegate (bool success)
                {
                    if (success)
                    {
                        UpdateAskForLivesFriends(friends);
                    }

                    _askFriendsEvent.Invoke(success);
                });
        }

        // Method to compose friends from the list of ask-for-lives availables
        public List<TPSocialUser> GetAskForLivesAvailableFriends()
        {
            // With nothing asked yet, the friends list is returned as the manager gives it,
            // possibly null.
            if (_askedFriendIDs == null || _askedFriendIDs.Count <= 0)
            {
                return FacebookManager.instance.GetAllFriends();
            }

            var friends = FacebookManager.instance.GetAllFriends();
            if (friends == null || friends.Count <= 0)
            {
                return null;
            }

            // Removes friends whose Id matches an asked ID, working in place on the list
            // GetAllFriends returned.
            for (int i = 0; i < _askedFriendIDs.Count; i++)
            {
                string askedFriend = _askedFriendIDs[i];
                for (int j = 0; j < friends.Count; j++)
                {
                    if (friends[j].Id.Equals(askedFriend))
                    {
                        friends.RemoveAt(j);
                    }
                }
            }

            return friends;
        }

        //============================ GET and SET =============================

        public void AddLoadFriendsListener(UnityAction<List<TPSocialUser>> listener)
        {
            _loadFriendsAskForLivesEvent.AddListener(listener);
        }

        public void RemoveLoadFriendsListener(UnityAction<List<TPSocialUser>> listener)
        {
            _loadFriendsAskForLivesEvent.RemoveListener(listener);
        }

        public void AddAskFriendsListener(UnityAction<bool> listener)
        {
            _askFriendsEvent.AddListener(listener);
        }

        public void RemoveAskFriendsListener(UnityAction<bool> listener)
        {
            _askFriendsEvent.RemoveListener(listener);
        }


        public void AddLoadFriendsRequestsListener(UnityAction<List<TPSocialRequest>> listener)
        {
            _loadFriendsLivesRequestsEvent.AddListener(listener);
        }

        public void RemoveLoadFriendsRequestsListener(UnityAction<List<TPSocialRequest>> listener)
        {
            _loadFriendsLivesRequestsEvent.RemoveListener(listener);
        }

        public void AddSolveFriendsRequestsListener(UnityAction<LivesRequestStatusPriority, List<string>> listener)
        {
            _solveFriendsLivesRequestsEvent.AddListener(listener);
        }

        public void RemoveSolveFriendsRequestsListener(UnityAction<LivesRequestStatusPriority, List<string>> listener)
        {
            _solveFriendsLivesRequestsEvent.RemoveListener(listener);
        }

        public void ReloadFriendsCachedList()
        {
            ReloadFriendsRequests();
        }

        /// <summary>
        /// Each call must be paired with RemoveCounterToReloadFriendsRequests, or midnight reloads
        /// stay postponed.
        /// </summary>
        public void AddCounterToReloadFriendsRequests()
        {
            _lockReloadFriendsRequestsCounter++;
        }

        public void RemoveCounterToReloadFriendsRequests()
        {
            _lockReloadFriendsRequestsCounter--;
            // Only the release that brings the counter to zero or below can reload, and only if a
            // reload was postponed in the meantime. A negative counter is logged but still
            // reloads.
            if (_lockReloadFriendsRequestsCounter > 0)
            {
                return;
            }

            if (_lockReloadFriendsRequestsCounter < 0)
            {
                FenleLix.LogError("FacebookLivesController: request counter went under zero");
            }

            if (_needReloadFriendsRequests)
            {
                ReloadFriendsRequests();
            }
        }

        //============================ Internal Methods =============================
        private void SaveAskedFriends(List<TPSocialUser> newAskedFriends = null)
        {
            if (newAskedFriends != null)
            {
                for (int i = 0; i < newAskedFriends.Count; i++)
                {
                    string newFriendId = newAskedFriends[i].Id;
                    if (!_askedFriendIDs.Contains(newFriendId))
                    {
                        _askedFriendIDs.Add(newFriendId);
                    }
                    else
                    {
                        FenleLix.LogError("FacebookLivesController: duplicated friend asked Id - " + newFriendId);
                    }
                }
            }

            // An empty list is stored as an empty string, which GetAskedFriendIDs reads back as
            // null.
            if (_askedFriendIDs.Count <= 0)
            {
                PlayerStatus.SetFacebookAskedForLivesFriends(string.Empty);
                return;
            }

            // Builds "timestamp=id1,id2,...": IDs a and b give DateTime.Now.ToString() + "=a,b".
            // The timestamp is rewritten on every save, so it marks the last change.
            var idListBuilder = new System.Text.StringBuilder(DateTime.Now.ToString() + DATE_TIME_SEPARATOR + _askedFriendIDs[0]);
            for (int i = 1; i < _askedFriendIDs.Count; i++)
            {
                idListBuilder.Append(FACEBOOK_USER_ID_SEPARATOR).Append(_askedFriendIDs[i]);
            }

            PlayerStatus.SetFacebookAskedForLivesFriends(idListBuilder.ToString());
        }

        /// <summary>
        /// Rebuilds the cache from the service's cached requests. It keeps the first request of
        /// each repeated group and asks the service to delete the later ones, with ASKFOR requests
        /// processed before SEND requests.
        /// </summary>
        private List<TPSocialRequest> GetAvailableFriendsLivesRequests()
        {
            bool requestExistsAlready = false;
            _friendsLivesRequests = new List<TPSocialRequest>();
            if (TPApp.Social.CachedRequests == null)
            {
                return _friendsLivesRequests;
            }

            // Iterate for AskForLives requests
            foreach (var request in TPApp.Social.CachedRequests[TPSocialRequest.RequestType.ASKFOR])
            {
                requestExistsAlready = false;
                // Compares only against requests already kept. A repeat must share the type, so an
                // ASKFOR and a SEND never match each other.
                foreach (var loadedRequest in _friendsLivesRequests)
                {
                    if (AreRequestsRepeated(request, loadedRequest))
                    {
                        // The duplicate is deleted remotely and not kept; the callback only logs a
                        // failure.
                        TPApp.Social.DeleteRequest
                            ( request
                            , delegate (bool success)
                        {
                                    if (!success)
                                    {
                                        FenleLix.LogError("FacebookLivesController: request " + loadedRequest + " could not be deleted!");
                                    }
                                });

                        requestExistsAlready = true;
                        break;
                    }
                }

                if (!requestExistsAlready)
                {
                    _friendsLivesRequests.Add(request);
                }
            }

            // Iterate for SendLives requests
            foreach (var request in TPApp.Social.CachedRequests[TPSocialRequest.RequestType.SEND])
            {
                requestExistsAlready = false;
                foreach (var loadedRequest in _friendsLivesRequests)
                {
                    if (AreRequestsRepeated(request, loadedRequest))
                    {
                        TPApp.Social.DeleteRequest
                            ( request
                            , delegate (bool success)
                            {
                                if (!success)
                                {
                                    FenleLix.LogError("FacebookLivesController: request " + loadedRequest + " could not be deleted!");
                                }
                            });
                        requestExistsAlready = true;
                        break;
                    }
                }

                if (!requestExistsAlready)
                {
                    _friendsLivesRequests.Add(request);
                }
            }

            return _friendsLivesRequests;
        }

        private void RequestResolveCallback(LivesRequestStatusPriority status, List<string> requestIds)
        {
            _solveFriendsLivesRequestsEvent.Invoke(status, requestIds);
        }

        //Returns all the previously asked friend IDs, and fills in the last friend-list modification date
        private List<string> GetAskedFriendIDs(out DateTime lastDate)
        {
            // Starts at DateTime.MinValue, so any early return leaves a date before today.
            lastDate = new DateTime();

            string askedFriendString = PlayerStatus.GetFacebookAskedForLivesFriends();
            if (string.IsNullOrEmpty(askedFriendString))
            {
                return null;
            }

            // Expects exactly two parts, the timestamp and the IDs. The writer's ToString and the
            // TryParse below both use the current culture.
            var askedFriendArray = askedFriendString.Split(DATE_TIME_SEPARATOR);
            FenleLix.Assert(askedFriendArray != null && askedFriendArray.Length == 2, "FacebookLivesController: could not parse askedFriendString - " + askedFriendString);
            var dateDataString = askedFriendArray[0];
            if (!DateTime.TryParse(dateDataString, out lastDate))
            {
                FenleLix.LogError("FacebookLivesController: could not parse askedFriendData for date - " + dateDataString);
                return null;
            }

            var friendIdsDataString = askedFriendArray[1];
            var friendIdsArray = friendIdsDataString.Split(FACEBOOK_USER_ID_SEPARATOR);
            if (friendIdsArray == null || friendIdsArray.Length <= 0)
            {
                FenleLix.Log("FacebookLivesController: could not parse askedFriendsData for friends id - " + friendIdsDataString);
                return null;
            }

            // Each comma-separated piece becomes one ID.
            return new List<string>(friendIdsArray);
        }

        /// <summary>
        /// Reloads the asked IDs from storage and starts a new day when needed: a saved date
        /// earlier than today clears them, so yesterday's friends become askable again. Example:
        /// with a and b saved yesterday, asking c today saves only c. Storage is rewritten through
        /// SaveAskedFriends on every call.
        /// </summary>
        private void UpdateAskForLivesFriends(List<TPSocialUser> newAskedFriends = null)
        {
            DateTime lastDate;
            _askedFriendIDs = GetAskedFriendIDs(out lastDate);
            if (DateTime.Now.Date > lastDate.Date && _askedFriendIDs != null)
            {
                _askedFriendIDs.Clear();
            }
            else if (_askedFriendIDs == null)
            {
                // Nothing stored or a parse failure gives a fresh empty list.
                _askedFriendIDs = new List<string>(8);
            }

            SaveAskedFriends(newAskedFriends);
        }

        /// <summary>
        /// Refetches the requests and rebuilds the cache without raising the load event.
        /// </summary>
        private void UpdateFriendsLivesRequest()
        {
            TPApp.Social.FetchSocialRequests
                ( delegate (Dictionary<TPSocialRequest.RequestType, List<TPSocialRequest>> requests)
                {
                    GetAvailableFriendsLivesRequests();
                });
        }

        /// <summary>
        /// Counts down the shared pending-call counter. The call that reaches zero raises the solve
        /// event with the status and IDs it was given.
        /// </summary>
        private void AtomicSolveRequestsCallbackCheck(ref int requestsLeft, LivesRequestStatusPriority requestsStatus, List<string> succeededIds)
        {
            lock (lockObj)
            {
                requestsLeft--; //atomic operation
                if (requestsLeft == 0)
                {
                    RequestResolveCallback(requestsStatus, succeededIds);
                }
            }
        }

        /// <summary>
        /// Merges one group's outcome into the shared state. Success appends its IDs and lifts
        /// WAITING to REQUEST_SUCCEEDED, while failure lifts any lower status to CONNECTION_FAILED.
        /// For example, an overflow followed by a failed claim ends as CONNECTION_FAILED with no
        /// IDs.
        /// </summary>
        private void HandleLivesRequest(bool success, List<string> requestIds, ref int requestsLeft, ref LivesRequestStatusPriority requestStatus, ref List<string> succeededIds)
        {
            if (success)
            {
                succeededIds.AddRange(requestIds);
                if (requestStatus < LivesRequestStatusPriority.REQUEST_SUCCEEDED)
                {
                    requestStatus = LivesRequestStatusPriority.REQUEST_SUCCEEDED;
                }
            }
            else if (requestStatus < LivesRequestStatusPriority.CONNECTION_FAILED)
            {
                requestStatus = LivesRequestStatusPriority.CONNECTION_FAILED;
            }

            AtomicSolveRequestsCallbackCheck(ref requestsLeft, requestStatus, succeededIds);
        }

        /// <summary>
        /// Runs the reload now, or marks it as pending while the counter is held.
        /// </summary>
        private void CheckReloadFriendsRequests()
        {
            if (_lockReloadFriendsRequestsCounter == 0)
            {
                ReloadFriendsRequests();
            }
            else
            {
                _needReloadFriendsRequests = true;
            }
        }

        private void UpdateReloadFriendsRequestsTimer()
        {
            // Delay until the next local midnight: at 22:30 it is 1.5 hours, i.e. 5400 seconds.
            _tpStopWatch = TPTimer.RunWithDelay((float)(DateTime.Today.AddDays(1) - DateTime.Now).TotalSeconds, CheckReloadFriendsRequests);
        }

        /// <summary>
        /// Refreshes the asked IDs, reloads the askable friends, clears the pending flag and
        /// restarts the midnight timer.
        /// </summary>
        private void ReloadFriendsRequests()
        {
            UpdateAskForLivesFriends();
            LoadAskForLivesAvailableFriends();
            _needReloadFriendsRequests = false;
            _tpStopWatch.Kill();
            UpdateReloadFriendsRequestsTimer();
        }

        /// <summary>
        /// The events are created before the first load because that load may invoke them. The
        /// timer is created last, before any ReloadFriendsRequests call can kill it.
        /// </summary>
        private void Init()
        {
            _loadFriendsAskForLivesEvent = new FacebookLivesControllerLoadFriendsEvent();
            _askFriendsEvent = new FacebookLivesControllerAskFriendsEvent();
            _loadFriendsLivesRequestsEvent = new FacebookLivesControllerLoadRequestsEvent();
            _solveFriendsLivesRequestsEvent = new FacebookLivesControllerSolveRequestsEvent();

            UpdateAskForLivesFriends();
            LoadAskForLivesAvailableFriends();
            UpdateReloadFriendsRequestsTimer();
        }

        //============================ Inherited =============================
        private void Awake()
        {
            Init();
        }

        /// <summary>
        /// On resume, reschedules the midnight timer from the current time and reloads or defers,
        /// so a day change while paused is picked up.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (!pauseStatus)
            {
                UpdateReloadFriendsRequestsTimer();
                CheckReloadFriendsRequests();
            }
        }
    }
}
