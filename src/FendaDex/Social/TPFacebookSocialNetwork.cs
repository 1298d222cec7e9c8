/*
 * Wraps the Facebook Unity SDK behind ISocialNetwork and adds Graph calls for friends, app
 * requests and invites. Login and user lookup first make sure the SDK is initialized through
 * WhenInitialized, while the other calls refuse at once through IsLoggedIn and answer false or
 * null. Every SDK answer goes through GetError, so an error string, a cancellation and a missing
 * result all count as failure. Graph JSON is walked with null-tolerant helpers, so a missing field
 * becomes null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;

namespace FendaDex.Social
{
    public class TPFacebookSocialNetwork : ISocialNetwork
    {
        #region Constants

        private const string LOG_TAG = "[TPFacebookSocialNetwork] ";
        private const string USER_FIELDS = "?fields=id,name,picture";
        private const string FRIENDS_QUERY = "/me/friends" + USER_FIELDS;
        /// <summary>
        /// ParseRequest reads id, from, to, action_type and object; the data field requested here
        /// is not read.
        /// </summary>
        private const string REQUESTS_QUERY = "/me/apprequests?fields=id,from,to,action_type,object,data";
        private const string PERMISSIONS_QUERY = "/me/permissions";
        private const string NOT_LOGGED_IN = "Not logged into Facebook";
        private static readonly string[] READ_PERMISSIONS = { "public_profile", "user_friends" };

        #endregion

        #region ISocialNetwork implementation

        public bool IsLoggedIn()
        {
            return FB.IsInitialized && FB.IsLoggedIn;
        }

        /// <summary>
        /// Works in two asynchronous steps, login and then a fetch of the "me" profile; the
        /// callback gets true and a TPLoginUser only when both succeed.
        /// </summary>
        public void Login(Action<bool, TPLoginUser, string> callback)
        {
            WhenInitialized(() =>
            {
                FB.LogInWithReadPermissions(READ_PERMISSIONS, result =>
                {
                    AccessToken token = result.AccessToken ?? AccessToken.CurrentAccessToken;
                    string error = GetError(result);
                    // A result with no error and no token still counts as failure, which
                    // guarantees that token is non-null where TPLoginUser is built below.
                    if (error == null && token == null)
                    {
                        error = "Facebook login gave no access token";
                    }

                    if (error != null)
                    {
                        callback(false, null, error);
                        return;
                    }

                    FetchUserData("me", user =>
                    {
                        if (user == null)
                        {
                            callback(false, null, "Could not fetch the Facebook user data");
                            return;
                        }

                        callback(true, new TPLoginUser(user.Id, user.PictureUrl, user.Name, token.TokenString, token.UserId), "Logged into Facebook as " + user.Name);
                    });
                });
            });
        }

        /// <summary>
        /// Success is judged by asking IsLoggedIn again after logging out; with an uninitialized
        /// SDK nothing is called and success is reported, since IsLoggedIn is already false.
        /// </summary>
        public void Logout(Action<bool, string> callback)
        {
            if (FB.IsInitialized)
            {
                FB.LogOut();
            }

            bool success = !IsLoggedIn();
            callback(success, success ? "Logged out of Facebook" : "Could not log out of Facebook");
        }

        /// <summary>
        /// Any error-free answer from /me/permissions counts as connected; the permission list
        /// itself is not inspected.
        /// </summary>
        public void FetchAppConnectionStatus(Action<bool, string> callback)
        {
            if (!IsLoggedIn())
            {
                callback(false, NOT_LOGGED_IN);
                return;
            }

            FB.API(PERMISSIONS_QUERY, HttpMethod.GET, result =>
            {
                string error = GetError(result);
                callback(error == null, error ?? "The app is connected to Facebook");
            });
        }

        /// <summary>
        /// Needs only initialization, not login; the callback gets null on error, and also when
        /// ResultDictionary is null.
        /// </summary>
        public void FetchUserData(string userId, Action<TPSocialUser> callback)
        {
            WhenInitialized(() =>
            {
                FB.API("/" + userId + USER_FIELDS, HttpMethod.GET, result =>
                {
                    string error = GetError(result);
                    if (error != null)
                    {
                        FenleLix.LogError(LOG_TAG + "Could not fetch the user " + userId + ": " + error);
                        callback(null);
                        return;
                    }

                    callback(ParseUser(result.ResultDictionary));
                });
            });
        }

        #endregion

        #region Graph

        public void FetchFriends(Action<List<TPSocialUser>> callback)
        {
            // FetchList passes only non-null dictionaries, so ParseUser never puts null entries in
            // this list.
            FetchList(FRIENDS_QUERY, items => items.Select(item => (TPSocialUser)ParseUser(item)).ToList(), callback);
        }

        public void FetchRequests(Action<List<TPSocialRequest>> callback)
        {
            // Requests that ParseRequest rejects are dropped rather than kept as nulls.
            FetchList(REQUESTS_QUERY, items => items.Select(ParseRequest).Where(request => request != null).ToList(), callback);
        }

        public void SendRequest(string message, TPSocialRequest.RequestType requestType, string objectId, string data, string title, List<string> to, Action<bool> callback)
        {
            if (!IsLoggedIn())
            {
                FenleLix.LogError(LOG_TAG + "Could not send the request: " + NOT_LOGGED_IN);
                callback(false);
                return;
            }

            // Only ASKFOR keeps its own action type; every other RequestType is sent as SEND.
            OGActionType actionType = requestType == TPSocialRequest.RequestType.ASKFOR ? OGActionType.ASKFOR : OGActionType.SEND;
            FB.AppRequest(message, actionType, objectId, to, data, title, result =>
            {
                string error = GetError(result);
                if (error != null)
                {
                    FenleLix.LogError(LOG_TAG + "Could not send the request: " + error);
                }

                callback(error == null);
            });
        }

        public void DeleteRequest(string requestId, Action<bool> callback)
        {
            if (!IsLoggedIn())
            {
                FenleLix.LogError(LOG_TAG + "Could not delete the request " + requestId + ": " + NOT_LOGGED_IN);
                callback(false);
                return;
            }

            FB.API("/" + requestId, HttpMethod.DELETE, result =>
            {
                string error = GetError(result);
                if (error != null)
                {
                    FenleLix.LogError(LOG_TAG + "Could not delete the request " + requestId + ": " + error);
                }

                callback(error == null);
            });
        }

        /// <summary>
        /// Both strings are parsed with new Uri before the SDK call, so a null or malformed URL
        /// throws instead of reaching the callback.
        /// </summary>
        public void AppInvite(string appLinkUrl, string previewImageUrl, Action<bool> callback)
        {
            if (!IsLoggedIn())
            {
                FenleLix.LogError(LOG_TAG + "Could not invite: " + NOT_LOGGED_IN);
                callback(false);
                return;
            }

            FB.Mobile.AppInvite(new Uri(appLinkUrl), new Uri(previewImageUrl), result =>
            {
                string error = GetError(result);
                if (error != null)
                {
                    FenleLix.Log(LOG_TAG + "The invite was not sent: " + error);
                }

                callback(error == null);
            });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The callback gets null when logged out or on error, and otherwise a parsed list that may
        /// be empty, so callers can tell failure from no results.
        /// </summary>
        private void FetchList<T>(string query, Func<List<IDictionary<string, object>>, List<T>> parse, Action<List<T>> callback)
        {
            if (!IsLoggedIn())
            {
                FenleLix.LogError(LOG_TAG + "Could not fetch " + query + ": " + NOT_LOGGED_IN);
                callback(null);
                return;
            }

            FB.API(query, HttpMethod.GET, result =>
            {
                string error = GetError(result);
                if (error != null)
                {
                    FenleLix.LogError(LOG_TAG + "Could not fetch " + query + ": " + error);
                    callback(null);
                    return;
                }

                // Lists sit under "data"; if that is missing or not a List<object>, an empty list
                // is parsed, and OfType drops entries that are not dictionaries, nulls included.
                List<object> data = GetValue(result.ResultDictionary, "data") as List<object>;
                List<IDictionary<string, object>> items = data == null
                    ? new List<IDictionary<string, object>>()
                    : data.OfType<IDictionary<string, object>>().ToList();
                callback(parse(items));
            });
        }

        /// <summary>
        /// Runs action at once when the SDK is ready; otherwise it starts FB.Init and runs action
        /// after FB.ActivateApp in the init callback, so when action runs depends on this state.
        /// </summary>
        private static void WhenInitialized(Action action)
        {
            if (FB.IsInitialized)
            {
                action();
                return;
            }

            FB.Init(() =>
            {
                FB.ActivateApp();
                action();
            });
        }

        private static string GetError(IResult result)
        {
            if (result == null)
            {
                return "No answer from Facebook";
            }

            if (!string.IsNullOrEmpty(result.Error))
            {
                return result.Error;
            }

            // A non-empty Error wins over Cancelled; null means success.
            return result.Cancelled ? "Cancelled by the user" : null;
        }

        private static TPFacebookUser ParseUser(IDictionary<string, object> user)
        {
            if (user == null)
            {
                return null;
            }

            // Because GetValue accepts a null dictionary, a missing level of picture.data.url just
            // gives a null pictureUrl: {"picture":{"data":{"url":u}}} yields u, while
            // {"picture":{}} yields null.
            string pictureUrl = GetString(GetValue(GetValue(user, "picture") as IDictionary<string, object>, "data") as IDictionary<string, object>, "url");
            return new TPFacebookUser(GetString(user, "id"), pictureUrl, GetString(user, "name"));
        }

        private static TPSocialRequest ParseRequest(IDictionary<string, object> item)
        {
            TPSocialRequest.RequestType requestType;
            string actionType = GetString(item, "action_type");
            // Upper-casing before the case-sensitive Enum.TryParse lets "askfor" match
            // RequestType.ASKFOR; a request also needs parsable from and to users or it is
            // rejected.
            if (actionType == null || !Enum.TryParse(actionType.ToUpperInvariant(), out requestType))
            {
                return null;
            }

            TPFacebookUser from = ParseUser(GetValue(item, "from") as IDictionary<string, object>);
            TPFacebookUser to = ParseUser(GetValue(item, "to") as IDictionary<string, object>);
            if (from == null || to == null)
            {
                return null;
            }

            // objectId is null when the request has no object.
            return new TPSocialRequest
            {
                requestId = GetString(item, "id"),
                from = from,
                to = to,
                objectId = GetString(GetValue(item, "object") as IDictionary<string, object>, "id"),
                requestType = requestType
            };
        }

        private static object GetValue(IDictionary<string, object> dictionary, string key)
        {
            object value;
            return dictionary != null && dictionary.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// Found values go through ToString, so numeric JSON values come back as text.
        /// </summary>
        private static string GetString(IDictionary<string, object> dictionary, string key)
        {
            object value = GetValue(dictionary, key);
            return value == null ? null : value.ToString();
        }

        #endregion
    }
}
