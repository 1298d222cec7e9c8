/*
 * Front end over TPFacebookSocialNetwork that caches the last successful fetch of friends and of
 * app requests, and builds gift flows from single network calls. A fetch replaces its cache only
 * when the network returns a list. Callers receive copies through CachedFriends and
 * CachedRequests, so editing a returned list never changes the cache. Deleting requests, alone or
 * in batches, also removes them from the request cache on success, and every public callback may
 * be null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FendaDex.Social
{
    public class TPSocial
    {
        #region Constants

        private const string LOG_TAG = "[TPSocial] ";

        #endregion

        #region Fields

        private readonly TPFacebookSocialNetwork socialNetwork;
        private List<TPSocialUser> cachedFriends;
        private Dictionary<TPSocialRequest.RequestType, List<TPSocialRequest>> cachedRequests;

        #endregion

        public TPSocial(TPFacebookSocialNetwork socialNetwork)
        {
            socialNetwork.ThrowIfNull("socialNetwork");

            this.socialNetwork = socialNetwork;
        }

        #region Properties

        /// <summary>
        /// True only when the device reports some network reachability and the Facebook session is
        /// logged in.
        /// </summary>
        public bool IsAvailable
        {
            get { return Application.internetReachability != NetworkReachability.NotReachable && socialNetwork.IsLoggedIn(); }
        }

        public List<TPSocialUser> CachedFriends
        {
            // Null until the first successful fetch, otherwise a shallow copy: the user objects
            // are shared but the list is not.
            get { return cachedFriends == null ? null : new List<TPSocialUser>(cachedFriends); }
        }

        public Dictionary<TPSocialRequest.RequestType, List<TPSocialRequest>> CachedRequests
        {
            // Copies the dictionary and each of its lists, so removing items from a returned list
            // leaves cachedRequests intact.
            get { return cachedRequests == null ? null : cachedRequests.ToDictionary(pair => pair.Key, pair => new List<TPSocialRequest>(pair.Value)); }
        }

        #endregion

        #region Public Methods

        public void FetchFriends(Action<List<TPSocialUser>> callback)
        {
            socialNetwork.FetchFriends(friends =>
            {
                // A failed fetch (null) keeps the previous cache but still hands null to the
                // callback.
                if (friends != null)
                {
                    cachedFriends = friends;
                    FenleLix.Log(LOG_TAG + string.Format("{0} friends fetched", friends.Count));
                }

                if (callback != null)
                {
                    callback(friends == null ? null : CachedFriends);
                }
            });
        }

        public void FetchSocialRequests(Action<Dictionary<TPSocialRequest.RequestType, List<TPSocialRequest>>> callback)
        {
            socialNetwork.FetchRequests(requests =>
            {
                if (requests != null)
                {
                    // Rebuilt from scratch with a key for every RequestType value, so each type
                    // maps to a list even when it is empty. For example, two ASKFOR requests and
                    // one SEND request give ASKFOR with 2 items, SEND with 1, and any other type
                    // with 0.
                    cachedRequests = new Dictionary<TPSocialRequest.RequestType, List<TPSocialRequest>>();
                    foreach (TPSocialRequest.RequestType requestType in Enum.GetValues(typeof(TPSocialRequest.RequestType)))
                    {
                        cachedRequests[requestType] = requests.Where(request => request.requestType == requestType).ToList();
                    }
                    FenleLix.Log(LOG_TAG + string.Format("{0} requests fetched", requests.Count));
                }

                if (callback != null)
                {
                    callback(requests == null ? null : CachedRequests);
                }
            });
        }

        public void ClaimGift(List<TPSocialRequest> requests, Action<bool> callback)
        {
            // Claiming a gift only deletes the requests; no credits or items are granted here.
            DeleteRequests(requests, callback);
        }

        public void AcceptSolicitation(List<TPSocialRequest> requests, string description, string objectId, string data, string title, Action<bool> callback)
        {
            // Each sender gets one reply: two requests from the same friend yield a single
            // recipient ID, yet both requests are deleted once the send succeeds.
            List<string> requesters = requests.Select(request => request.from.Id).Distinct().ToList();
            socialNetwork.SendRequest(description, TPSocialRequest.RequestType.SEND, objectId, data, title, requesters, success =>
            {
                // Requests are deleted only when the reply was sent; a failed send leaves them and
                // reports false.
                if (success)
                {
                    DeleteRequests(requests, callback);
                }
                else if (callback != null)
                {
                    callback(false);
                }
            });
        }

        public void AskForGiftToUser(string message, string objectId, string data, string title, List<TPSocialUser> users, Action<bool> callback)
        {
            // Unlike in AcceptSolicitation, IDs are not de-duplicated here.
            List<string> userIds = users.Select(user => user.Id).ToList();
            socialNetwork.SendRequest(message, TPSocialRequest.RequestType.ASKFOR, objectId, data, title, userIds, success =>
            {
                if (callback != null)
                {
                    callback(success);
                }
            });
        }

        public void DeleteRequest(TPSocialRequest request, Action<bool> callback)
        {
            socialNetwork.DeleteRequest(request.requestId, success =>
            {
                // The cache is trimmed only after the server deletion succeeds, and only within
                // the request's own type list, matching by requestId.
                if (success && cachedRequests != null && cachedRequests.ContainsKey(request.requestType))
                {
                    cachedRequests[request.requestType].RemoveAll(cached => cached.requestId == request.requestId);
                }

                if (callback != null)
                {
                    callback(success);
                }
            });
        }

        public void AppInvite(string appLinkUrl, string imageUrl, Action<bool> callback)
        {
            socialNetwork.AppInvite(appLinkUrl, imageUrl, success =>
            {
                if (callback != null)
                {
                    callback(success);
                }
            });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Deletes a batch and calls back once, with true only if every deletion succeeded. The
        /// caller's list is copied first, and pending holds the full count before any deletion
        /// starts, so callbacks that fire synchronously (for example when logged out) cannot reach
        /// zero early. For example, three requests with one failure end at pending 0 with
        /// allDeleted false. An empty list answers true at once.
        /// </summary>
        private void DeleteRequests(List<TPSocialRequest> requests, Action<bool> callback)
        {
            List<TPSocialRequest> toDelete = new List<TPSocialRequest>(requests);
            int pending = toDelete.Count;
            bool allDeleted = true;
            if (pending == 0 && callback != null)
            {
                callback(true);
            }

            foreach (TPSocialRequest request in toDelete)
            {
                DeleteRequest(request, success =>
                {
                    allDeleted &= success;
                    pending--;
                    if (pending == 0 && callback != null)
                    {
                        callback(allDeleted);
                    }
                });
            }
        }

        #endregion
    }
}
