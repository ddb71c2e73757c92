// Stand-in for the GameSparks client SDK: requests, sent as JSON to the host's handler (GSHost).
using System;
using System.Collections.Generic;
using GameSparks.Api.Responses;
using GameSparks.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Api.Requests
{
    /// <summary>
    /// A request is the JSON object {"@class": ".&lt;RequestType&gt;", ...properties}. Send hands it
    /// to GSHost and calls back synchronously, inside Send, with the response (errors included).
    /// </summary>
    public abstract class GSTypedRequest<TSelf, TResponse> where TSelf : GSTypedRequest<TSelf, TResponse> where TResponse : GSTypedResponse
    {
        protected readonly JObject m_Request = new JObject();
        private readonly Func<GSData, TResponse> m_MakeResponse;

        protected GSTypedRequest(string requestClass, Func<GSData, TResponse> makeResponse)
        {
            m_Request["@class"] = "." + requestClass;
            m_MakeResponse = makeResponse;
        }

        /// <summary>Client-side delivery options; not part of the request JSON.</summary>
        public bool Durable { get; private set; }
        public int MaxResponseTimeInMillis { get; private set; }

        public string JSONString { get { return m_Request.ToString(Formatting.None); } }

        public TSelf SetDurable(bool durable) { Durable = durable; return (TSelf)this; }
        public TSelf SetMaxResponseTimeInMillis(int millis) { MaxResponseTimeInMillis = millis; return (TSelf)this; }
        public TSelf SetScriptData(GSRequestData scriptData) { return Set("scriptData", scriptData); }

        protected TSelf Set(string key, object value) { m_Request[key] = GSData.ToToken(value); return (TSelf)this; }

        /// <summary>
        /// Durable and MaxResponseTimeInMillis are never read here, so nothing is queued, retried
        /// or timed out, while the GameSparks SDK sends over its connection, keeps durable requests
        /// until they can be delivered, and gives a timeout error when no response comes in time.
        /// </summary>
        public void Send(Action<TResponse> callback)
        {
            TResponse response = m_MakeResponse(new GSData(GSHost.Answer(JSONString)));
            if(response is AuthenticationResponse auth && !auth.HasErrors && auth.UserId != null)
                GS.Authenticated = true;
            if(callback != null) callback(response);
        }
    }

    /// <summary>{"@class":".LogEventRequest","eventKey":..., each attribute as a top-level property}.</summary>
    public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
    {
        public LogEventRequest() : base("LogEventRequest", d => new LogEventResponse(d)) { }
        public LogEventRequest SetEventKey(string eventKey) { return Set("eventKey", eventKey); }
        public LogEventRequest SetEventAttribute(string key, string value) { return Set(key, value); }
        public LogEventRequest SetEventAttribute(string key, long value) { return Set(key, value); }
        public LogEventRequest SetEventAttribute(string key, GSData value) { return Set(key, value); }
    }

    /// <summary>{"@class":".AcceptChallengeRequest","challengeInstanceId":...,"scriptData":{...}}.</summary>
    public class AcceptChallengeRequest : GSTypedRequest<AcceptChallengeRequest, AcceptChallengeResponse>
    {
        public AcceptChallengeRequest() : base("AcceptChallengeRequest", d => new AcceptChallengeResponse(d)) { }
        public AcceptChallengeRequest SetChallengeInstanceId(string id) { return Set("challengeInstanceId", id); }
    }

    /// <summary>
    /// {"@class":".CreateChallengeRequest","challengeShortCode","accessType","endTime","expiryTime"
    /// (UTC, "yyyy-MM-ddTHH:mm:ssZ"),"usersToChallenge":[...],"scriptData":{...}}.
    /// </summary>
    public class CreateChallengeRequest : GSTypedRequest<CreateChallengeRequest, CreateChallengeResponse>
    {
        public CreateChallengeRequest() : base("CreateChallengeRequest", d => new CreateChallengeResponse(d)) { }
        public CreateChallengeRequest SetChallengeShortCode(string shortCode) { return Set("challengeShortCode", shortCode); }
        public CreateChallengeRequest SetAccessType(string accessType) { return Set("accessType", accessType); }
        public CreateChallengeRequest SetEndTime(DateTime time) { return Set("endTime", Time(time)); }
        public CreateChallengeRequest SetExpiryTime(DateTime time) { return Set("expiryTime", Time(time)); }
        public CreateChallengeRequest SetUsersToChallenge(List<string> userIds) { return Set("usersToChallenge", userIds); }

        static string Time(DateTime t) { return t.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture); }
    }

    /// <summary>{"@class":".DeviceAuthenticationRequest","deviceId","deviceOS","displayName"}.</summary>
    public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
    {
        public DeviceAuthenticationRequest() : base("DeviceAuthenticationRequest", d => new AuthenticationResponse(d)) { }
        public DeviceAuthenticationRequest SetDeviceId(string id) { return Set("deviceId", id); }
        public DeviceAuthenticationRequest SetDeviceOS(string os) { return Set("deviceOS", os); }
        public DeviceAuthenticationRequest SetDisplayName(string name) { return Set("displayName", name); }
    }

    /// <summary>{"@class":".FacebookConnectRequest","accessToken","doNotLinkToCurrentPlayer","switchIfPossible"}.</summary>
    public class FacebookConnectRequest : GSTypedRequest<FacebookConnectRequest, AuthenticationResponse>
    {
        public FacebookConnectRequest() : base("FacebookConnectRequest", d => new AuthenticationResponse(d)) { }
        public FacebookConnectRequest SetAccessToken(string token) { return Set("accessToken", token); }
        public FacebookConnectRequest SetDoNotLinkToCurrentPlayer(bool value) { return Set("doNotLinkToCurrentPlayer", value); }
        public FacebookConnectRequest SetSwitchIfPossible(bool value) { return Set("switchIfPossible", value); }
    }
}
