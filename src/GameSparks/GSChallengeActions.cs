/*
 * Carries match actions between clients as GameSparks log events. DoActionRequest sends an
 * action's JSON with the challenge id and action id and passes the server's answer to the caller
 * through GSChallenges.RequestResponse. ReceivedActionRequest gives an incoming message to the
 * callback set with SetOnActionRequestCallback, then acknowledges it with the message's cid, mid
 * and midx.
 */
using System;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Core;
using MGS.Debugging;

namespace Battleship.GameSparks
{
    /// <summary>
    /// The round based action queue: sends actions as "ActionRequest" events, hands received ones
    /// to the callback set and acknowledges each with an "ActionAck" event.
    /// </summary>
    public class GSChallengeActions
    {
        private const string TAG = "GS.Actions";

        private GSChallenges m_Challenges;
        private Action<GSMessage> m_OnActionRequest;

        public GSChallengeActions(GSChallenges challenges)
        {
            m_Challenges = challenges;
        }

        public void SetOnActionRequestCallback(Action<GSMessage> callback)
        {
            m_OnActionRequest = callback;
        }

        public void DoActionRequest(string cid, string actionId, string json, Action<int, object[]> callback)
        {
            LogEventRequest req = new LogEventRequest();
            req.SetEventKey("ActionRequest");
            req.SetDurable(true);
            req.SetMaxResponseTimeInMillis(m_Challenges.requestTimeout);
            req.SetEventAttribute("cid", cid);
            req.SetEventAttribute("actionId", actionId);
            req.SetEventAttribute("json", json);
            req.Send((response) =>
                {
                    // No follow-up step is given, so only the caller's callback sees the result.
                    m_Challenges.RequestResponse(response, callback, null);
                });
        }

        // message data: {"data": {"cid", "mid", "midx", ...the action}}
        public void ReceivedActionRequest(GSMessage message)
        {
            // The action sits two "data" levels deep, the same path MatchTimer.SyncGSTime reads.
            GSData data = message.BaseData.GetGSData("data").GetGSData("data");
            M.Log(TAG, "ReceivedActionRequest " + data.JSON);

            if (m_OnActionRequest != null)
            {
                m_OnActionRequest(message);
            }

            // The ack goes out after the callback returns, and also when no callback is set. A
            // message without midx makes .Value throw before any ack is sent.
            SendAckRequest(data.GetString("cid"), data.GetString("mid"), data.GetInt("midx").Value);
        }

        public void SendAckRequest(string cid, string mid, int midx)
        {
            LogEventRequest req = new LogEventRequest();
            req.SetEventKey("ActionAck");
            req.SetDurable(true);
            req.SetEventAttribute("cid", cid);
            req.SetEventAttribute("mid", mid);
            // Unlike DoActionRequest, no response timeout is set here. The response is handed on
            // with neither a callback nor a follow-up step.
            req.SetEventAttribute("midx", midx);
            req.Send((response) =>
                {
                    m_Challenges.RequestResponse(response, null, null);
                });
        }
    }
}
