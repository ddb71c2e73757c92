// Stand-in for the GameSparks client SDK: connection state and the host's hook that plays the server.
using System;
using GameSparks.Api.Messages;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GameSparks.Core
{
    public static class GS
    {
        /// <summary>True while the host has set a server handler.</summary>
        public static bool Available { get { return GSHost.Handler != null; } }

        /// <summary>True once an authentication request was answered without errors.</summary>
        public static bool Authenticated { get; internal set; }
    }

    /// <summary>
    /// Host side of the backend: every request's JSON goes to Handler, whose returned JSON is the
    /// response. With no handler the backend is unavailable and requests answer with an error.
    /// </summary>
    public static class GSHost
    {
        public const string UnavailableResponse = "{\"error\":{\"connection\":\"unavailable\"}}";

        public static Func<string, string> Handler;

        public static void SetHandler(Func<string, string> handler) { Handler = handler; }

        /// <summary>No handler, not authenticated, no message listeners.</summary>
        public static void Reset()
        {
            Handler = null;
            GS.Authenticated = false;
            ScriptMessage.Listener = null;
            ChallengeIssuedMessage.Listener = null;
            ChallengeStartedMessage.Listener = null;
        }

        /// <summary>
        /// Delivers a message the server pushes, by its "@class" (".ScriptMessage",
        /// ".ChallengeIssuedMessage", ".ChallengeStartedMessage"), to that type's Listener.
        /// Returns false if the class is unknown or nobody listens.
        /// </summary>
        public static bool Deliver(string messageJson)
        {
            JObject o = JObject.Parse(messageJson);
            GSData d = new GSData(o);
            switch((string)o["@class"])
            {
                case ".ScriptMessage": return Raise(ScriptMessage.Listener, new ScriptMessage(d));
                case ".ChallengeIssuedMessage": return Raise(ChallengeIssuedMessage.Listener, new ChallengeIssuedMessage(d));
                case ".ChallengeStartedMessage": return Raise(ChallengeStartedMessage.Listener, new ChallengeStartedMessage(d));
            }
            Debug.LogWarning("[GS] message of unknown class: " + messageJson);
            return false;
        }

        static bool Raise<T>(Action<T> listener, T message)
        {
            if(listener == null) return false;
            listener(message);
            return true;
        }

        /// <summary>Answers a request: the handler's JSON object, or an error object.</summary>
        internal static JObject Answer(string requestJson)
        {
            Func<string, string> handler = Handler;
            string json = handler == null ? UnavailableResponse : handler(requestJson);
            try
            {
                JObject o = string.IsNullOrEmpty(json) ? null : JObject.Parse(json);
                if(o != null) return o;
            }
            catch(Newtonsoft.Json.JsonReaderException) { }
            return JObject.Parse("{\"error\":{\"response\":\"invalid\"}}");
        }
    }
}
