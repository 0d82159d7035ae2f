// Stand-in for the Facebook SDK for Unity: sign-in is not rebuilt, so nobody is logged in and the
// game runs as a guest. Init calls back, a log-in is cancelled, Graph API calls and app requests
// answer with an error, and purchases are logged.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void FacebookDelegate<T>(T result);

    public enum HttpMethod { GET, DELETE }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; }
        public string TokenString { get; }
        public string UserId { get; }
        public IEnumerable<string> Permissions { get; }
    }

    public interface ILoginResult
    {
        string Error { get; }
        bool Cancelled { get; }
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult
    {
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
        public AccessToken AccessToken { get { return null; } }
        public string RawResult { get; set; }
        public IDictionary<string, object> ResultDictionary { get; set; }

        public static Result Failed(string error)
        {
            var answer = new Dictionary<string, object> { { "error", error } };
            return new Result { Error = error, ResultDictionary = answer, RawResult = MiniJSON.Json.Serialize(answer) };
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
            callback?.Invoke(new Result { Cancelled = true });
        }

        public static void LogOut() { }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            callback?.Invoke(Result.Failed(NotLoggedIn));
        }

        public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
        {
            callback?.Invoke(Result.Failed(NotLoggedIn));
        }

        public static void LogPurchase(float logPurchase, string currency, Dictionary<string, object> parameters)
        {
            Debug.Log("Facebook purchase: " + logPurchase + " " + currency + " " + MiniJSON.Json.Serialize(parameters));
        }
    }
}
