// Stand-in for Facebook.Unity's delegates, enums, result interfaces and AccessToken (sign-in: plain, a local test user).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public enum OGActionType
    {
        SEND,
        ASKFOR,
        TURN
    }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
        IList<object> ResultList { get; }
        Texture2D Texture { get; }
    }

    public interface IAppRequestResult : IResult
    {
        string RequestID { get; }
        IEnumerable<string> To { get; }
    }

    public interface IAppInviteResult : IResult
    {
    }

    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions, DateTime? lastRefresh)
        {
            TokenString = tokenString;
            UserId = userId;
            ExpirationTime = expirationTime;
            Permissions = permissions;
            LastRefresh = lastRefresh;
        }

        public static AccessToken CurrentAccessToken
        {
            get { return FacebookSession.Token; }
        }

        public string TokenString { get; private set; }

        public DateTime ExpirationTime { get; private set; }

        public IEnumerable<string> Permissions { get; private set; }

        public string UserId { get; private set; }

        public DateTime? LastRefresh { get; private set; }
    }

    internal class FacebookResult : ILoginResult, IGraphResult, IAppRequestResult, IAppInviteResult
    {
        internal FacebookResult(string rawResult, string error, bool cancelled)
        {
            RawResult = rawResult;
            Error = error;
            Cancelled = cancelled;
            if (rawResult != null)
            {
                var token = JToken.Parse(rawResult);
                ResultDictionary = Convert(token) as IDictionary<string, object>;
                ResultList = Convert(token) as IList<object>;
            }
        }

        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public string RawResult { get; private set; }
        public bool Cancelled { get; private set; }
        public AccessToken AccessToken { get; internal set; }
        public IList<object> ResultList { get; private set; }
        /// <summary>
        /// Never set, so it is always null here, whereas the Facebook SDK fills it when a Graph
        /// call returns an image.
        /// </summary>
        public Texture2D Texture { get; private set; }
        public string RequestID { get; internal set; }
        public IEnumerable<string> To { get; internal set; }

        public override string ToString()
        {
            return RawResult ?? Error ?? "";
        }

        static object Convert(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var pair in (JObject)token)
                    {
                        dict[pair.Key] = Convert(pair.Value);
                    }
                    return dict;
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (var item in (JArray)token)
                    {
                        list.Add(Convert(item));
                    }
                    return list;
                case JTokenType.Null:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
