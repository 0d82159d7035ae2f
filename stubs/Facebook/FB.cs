// Stand-in for the Facebook SDK for Unity: sign-in is not rebuilt. SPACE_FACEBOOK_USER names the
// user the phone's Facebook app is signed in as, "<id>:<first name>:<friend id>,<friend id>..."
// (the friends, those an invite is sent to, may be left out). When it is set, a log-in answers with
// an access token for that user (the permissions asked for, token "fb-<id>-<friend id>-...", from
// which the game's server reads the user and the friends as it would from Facebook), which IsLoggedIn and
// CurrentAccessToken follow until LogOut or until the setting names another user; "/me?fields=..."
// answers the user's id and first name, a DELETE of me/permissions drops the token's permissions,
// and an app request answers with the friends in "to". When it is not set, nobody is signed in, a
// log-in is cancelled, and Graph API calls and app requests answer with an error. Init calls back;
// purchases are logged. Every answer comes at once, within the call.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void FacebookDelegate<T>(T result);

    public enum HttpMethod { GET, DELETE }

    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            UserId = userId;
            Permissions = permissions;
        }

        static AccessToken current;

        /// <summary>The token of the last log-in, until LogOut, while the phone is still signed in as its user.</summary>
        public static AccessToken CurrentAccessToken
        {
            get { return current != null && PhoneUser.Read()?.Id == current.UserId ? current : null; }
            internal set { current = value; }
        }
        public string TokenString { get; }
        public string UserId { get; }
        public IEnumerable<string> Permissions { get; internal set; }
    }

    public interface ILoginResult
    {
        string Error { get; }
        bool Cancelled { get; }
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface IAppRequestResult
    {
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    class Result : ILoginResult, IGraphResult, IAppRequestResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public AccessToken AccessToken { get; set; }
        public string RawResult { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }

        public static Result Failed(string error)
        {
            var answer = new Dictionary<string, object> { { "error", error } };
            return new Result { Error = error, ResultDictionary = answer, RawResult = MiniJSON.Json.Serialize(answer) };
        }

        public static Result Answered(Dictionary<string, object> answer)
        {
            return new Result { ResultDictionary = answer, RawResult = MiniJSON.Json.Serialize(answer) };
        }
    }

    /// <summary>The user the phone's Facebook app is signed in as (SPACE_FACEBOOK_USER), or null.</summary>
    class PhoneUser
    {
        public string Id, FirstName;
        public string[] Friends;

        public static PhoneUser Read()
        {
            string value = Environment.GetEnvironmentVariable("SPACE_FACEBOOK_USER");
            string[] parts = (value ?? "").Split(':');
            if (parts[0].Trim().Length == 0) return null;
            return new PhoneUser
            {
                Id = parts[0].Trim(),
                FirstName = parts.Length > 1 ? parts[1].Trim() : "",
                Friends = parts.Length > 2 ? parts[2].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) : new string[0],
            };
        }
    }

    public static class FB
    {
        const string NotLoggedIn = "not logged in to Facebook";

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(InitDelegate onInitComplete)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            var user = PhoneUser.Read();
            if (user == null)
            {
                callback?.Invoke(new Result { Cancelled = true });
                return;
            }
            AccessToken.CurrentAccessToken = new AccessToken("fb-" + string.Join("-", user.Friends.Prepend(user.Id)), user.Id, new List<string>(permissions ?? new string[0]));
            var answer = new Dictionary<string, object> { { "user_id", user.Id }, { "access_token", AccessToken.CurrentAccessToken.TokenString } };
            var result = Result.Answered(answer);
            result.AccessToken = AccessToken.CurrentAccessToken;
            callback?.Invoke(result);
        }

        public static void LogOut() { AccessToken.CurrentAccessToken = null; }

        /// <summary>Signed in: GET "me?fields=..." (id and first_name) and DELETE "me/permissions"; any other query is an error.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            var token = AccessToken.CurrentAccessToken;
            if (token == null)
            {
                callback?.Invoke(Result.Failed(NotLoggedIn));
                return;
            }
            string[] pathAndQuery = query.TrimStart('/').Split('?');
            if (method == HttpMethod.DELETE && pathAndQuery[0] == "me/permissions")
            {
                token.Permissions = new List<string>();
                callback?.Invoke(Result.Answered(new Dictionary<string, object> { { "success", true } }));
            }
            else if (method == HttpMethod.GET && pathAndQuery[0] == "me")
            {
                var user = PhoneUser.Read();
                var answer = new Dictionary<string, object> { { "id", user.Id } };
                if (pathAndQuery.Length > 1 && pathAndQuery[1].StartsWith("fields=") && pathAndQuery[1].Substring(7).Split(',').Contains("first_name"))
                    answer["first_name"] = user.FirstName;
                callback?.Invoke(Result.Answered(answer));
            }
            else
            {
                callback?.Invoke(Result.Failed("unsupported Graph API call: " + method + " " + query));
            }
        }

        /// <summary>Answers that the request went to the signed-in phone user's friends, the ids in "to".</summary>
        public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
        {
            var user = PhoneUser.Read();
            if (user == null)
            {
                callback?.Invoke(Result.Failed(NotLoggedIn));
                return;
            }
            callback?.Invoke(Result.Answered(new Dictionary<string, object> { { "request", "request-" + user.Id }, { "to", user.Friends } }));
        }

        public static void LogPurchase(float logPurchase, string currency, Dictionary<string, object> parameters)
        {
            Debug.Log("Facebook purchase: " + logPurchase + " " + currency + " " + MiniJSON.Json.Serialize(parameters));
        }
    }
}
