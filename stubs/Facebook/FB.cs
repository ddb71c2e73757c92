// Stand-in for the Facebook SDK for Unity: sign-in, Graph calls and app links answered by the host (FBHost).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string RawResult { get; }
        string Error { get; }
        bool Cancelled { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IGraphResult : IResult { }
    public interface IAppLinkResult : IResult { string TargetUrl { get; } }
    public interface IAppInviteResult : IResult { }

    public class AccessToken
    {
        public AccessToken(string tokenString, string userId) { TokenString = tokenString; UserId = userId; }
        public string TokenString { get; private set; }
        public string UserId { get; private set; }
    }

    /// <summary>
    /// Host side: Handler(kind, detail) returns the raw JSON result. Kinds and details: "login"
    /// (permissions joined by ','), "graph" (the query), "applink" (""), "appinvite" (the two URLs
    /// joined by ' '). A login result with "access_token" (and "user_id") logs in. With no handler
    /// a login or invite is cancelled, a Graph call fails and there is no app link.
    /// </summary>
    public static class FBHost
    {
        public static Func<string, string, string> Handler;

        public static void Reset()
        {
            Handler = null;
            FB.IsInitialized = false;
            FB.LogOut();
        }

        internal static FBResult Ask(string kind, string detail, string unanswered)
        {
            Func<string, string, string> handler = Handler;
            return new FBResult(handler == null ? unanswered : handler(kind, detail));
        }
    }

    internal class FBResult : ILoginResult, IGraphResult, IAppLinkResult, IAppInviteResult
    {
        public FBResult(string raw)
        {
            RawResult = raw;
            try { ResultDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(raw ?? ""); }
            catch(JsonException) { Error = "invalid result"; }
            if(ResultDictionary == null) ResultDictionary = new Dictionary<string, object>();
            object v;
            if(ResultDictionary.TryGetValue("error", out v) && v != null) Error = v is JToken t ? t.ToString(Formatting.None) : v.ToString();
            Cancelled = ResultDictionary.TryGetValue("cancelled", out v) && v != null && string.Equals(v.ToString(), "true", StringComparison.OrdinalIgnoreCase);
            string token = Get("access_token");
            if(token != null && Error == null && !Cancelled) AccessToken = new AccessToken(token, Get("user_id"));
        }

        public string RawResult { get; private set; }
        public string Error { get; private set; }
        public bool Cancelled { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public AccessToken AccessToken { get; private set; }
        public string TargetUrl { get { return Get("target_url"); } }

        string Get(string key) { object v; return ResultDictionary.TryGetValue(key, out v) && v != null ? v.ToString() : null; }
    }

    /// <summary>Every call answers synchronously, inside the call.</summary>
    public static class FB
    {
        public static bool IsInitialized { get; internal set; }
        public static bool IsLoggedIn { get { return CurrentToken != null; } }
        internal static AccessToken CurrentToken;

        /// <summary>Completes at once: IsInitialized, then onInitComplete.</summary>
        public static void Init(Action onInitComplete = null, Action<bool> onHideUnity = null)
        {
            // onHideUnity is never called here, unlike the SDK, which calls it when its dialogs
            // cover or uncover the game.
            IsInitialized = true;
            if(onInitComplete != null) onInitComplete();
        }

        /// <summary>Reports an app activation to the service; nothing to do here.</summary>
        public static void ActivateApp() { }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            FBResult r = FBHost.Ask("login", permissions == null ? "" : string.Join(",", permissions), "{\"cancelled\":true}");
            if(r.AccessToken != null) CurrentToken = r.AccessToken;
            if(callback != null) callback(r);
        }

        public static void LogOut() { CurrentToken = null; }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
        {
            // The method and formData are ignored and only the query goes to the host, unlike the
            // SDK, which sends the Graph request with that HTTP method and form data.
            FBResult r = FBHost.Ask("graph", query, "{\"error\":\"unavailable\"}");
            if(callback != null) callback(r);
        }

        public static class Mobile
        {
            public static void FetchDeferredAppLinkData(FacebookDelegate<IAppLinkResult> callback)
            {
                FBResult r = FBHost.Ask("applink", "", "{}");
                if(callback != null) callback(r);
            }

            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                FBResult r = FBHost.Ask("appinvite", appLinkUrl + " " + previewImageUrl, "{\"cancelled\":true}");
                if(callback != null) callback(r);
            }
        }
    }
}
