// Stand-in for the GameSparks client SDK: typed responses and pushed messages over the JSON the host returns.
using System;
using GameSparks.Api.Types;
using GameSparks.Core;
using Newtonsoft.Json.Linq;

namespace GameSparks.Api
{
    public class GSTypedResponse
    {
        private readonly GSData m_Data;

        public GSTypedResponse(GSData data) { m_Data = data ?? new GSData(); }

        /// <summary>The whole response object.</summary>
        public GSData BaseData { get { return m_Data; } }
        public string JSONString { get { return m_Data.JSON; } }
        public GSData ScriptData { get { return m_Data.GetGSData("scriptData"); } }

        public bool HasErrors
        {
            get { JToken e = m_Data.Obj["error"]; return e != null && e.Type != JTokenType.Null; }
        }

        /// <summary>The "error" object (a plain error value is given as {"error": value}); null without errors.</summary>
        public GSData Errors
        {
            get
            {
                if(!HasErrors) return null;
                return m_Data.GetGSData("error") ?? new GSData(new JObject { ["error"] = m_Data.Obj["error"].DeepClone() });
            }
        }
    }
}

namespace GameSparks.Api.Types
{
    /// <summary>
    /// Only ChallengeId is read here, while the SDK's Challenge has typed getters for the other
    /// challenge fields as well, such as ChallengeName and Challenger.
    /// </summary>
    public class Challenge : GSData
    {
        internal Challenge(JObject obj) : base(obj) { }
        public string ChallengeId { get { return GetString("challengeId"); } }
    }
}

namespace GameSparks.Api.Responses
{
    public class LogEventResponse : GSTypedResponse { public LogEventResponse(GSData data) : base(data) { } }
    public class AcceptChallengeResponse : GSTypedResponse { public AcceptChallengeResponse(GSData data) : base(data) { } }

    public class CreateChallengeResponse : GSTypedResponse
    {
        public CreateChallengeResponse(GSData data) : base(data) { }
    }

    public class AuthenticationResponse : GSTypedResponse
    {
        public AuthenticationResponse(GSData data) : base(data) { }
        public string UserId { get { return BaseData.GetString("userId"); } }
        public string DisplayName { get { return BaseData.GetString("displayName"); } }
    }
}

namespace GameSparks.Api.Messages
{
    public class GSMessage : GSTypedResponse
    {
        public GSMessage(GSData data) : base(data) { }
        public string ExtCode { get { return BaseData.GetString("extCode"); } }
        public GSData Data { get { return BaseData.GetGSData("data"); } }
        protected Challenge GetChallenge() { JObject c = BaseData.Obj["challenge"] as JObject; return c == null ? null : new Challenge(c); }
    }

    public class ScriptMessage : GSMessage
    {
        public static Action<ScriptMessage> Listener;
        public ScriptMessage(GSData data) : base(data) { }
    }

    public class ChallengeIssuedMessage : GSMessage
    {
        public static Action<ChallengeIssuedMessage> Listener;
        public ChallengeIssuedMessage(GSData data) : base(data) { }
        public Challenge Challenge { get { return GetChallenge(); } }
    }

    public class ChallengeStartedMessage : GSMessage
    {
        public static Action<ChallengeStartedMessage> Listener;
        public ChallengeStartedMessage(GSData data) : base(data) { }
        public Challenge Challenge { get { return GetChallenge(); } }
    }
}
