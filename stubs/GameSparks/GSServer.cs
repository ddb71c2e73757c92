// Stand-in for the game's server, written for this project: a host sets Handle as GSHost's handler.
// It answers the requests the game sends, computed from each, keeps each player's save, and plays
// one opponent of its own; what it pushes reaches GSHost.Deliver on a later frame.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
    public class GSServer
    {
        const string OppId = "opp-1", OppName = "Rival", FakeOppName = "Drifter";
        const int OppRank = 3, TurnMillis = 30000;

        readonly bool m_WithOpponent;
        readonly Dictionary<string, string> m_Saves = new Dictionary<string, string>();
        readonly Dictionary<string, string> m_Links = new Dictionary<string, string>();
        readonly Dictionary<string, string> m_Names = new Dictionary<string, string>();
        string m_PlayerId;
        int m_Challenges;

        /// <summary>withOpponent false: a search ends in a simulated opponent, as no one else plays.</summary>
        public GSServer(bool withOpponent) { m_WithOpponent = withOpponent; }

        public string Handle(string requestJson)
        {
            JObject r = JObject.Parse(requestJson);
            switch((string)r["@class"])
            {
                case ".DeviceAuthenticationRequest":
                    string device = (string)r["deviceId"] ?? "";
                    return SignIn("player-" + device, Name(device));
                case ".FacebookConnectRequest":
                    string token = (string)r["accessToken"] ?? "";
                    string id, name;
                    if(!m_Links.TryGetValue(token, out id)) m_Links[token] = id = m_PlayerId ?? "fb-" + token;
                    return SignIn(id, m_Names.TryGetValue(id, out name) ? name : Name(token));
                case ".CreateChallengeRequest":
                    return new JObject { ["challengeInstanceId"] = NewChallengeId() }.ToString();
                case ".LogEventRequest":
                    return Event((string)r["eventKey"], r);
            }
            return "{}";
        }

        string SignIn(string id, string name)
        {
            m_PlayerId = id;
            m_Names[id] = name;
            return new JObject { ["userId"] = id, ["displayName"] = name }.ToString();
        }

        static string Name(string source) { return "Player " + source.Substring(0, System.Math.Min(4, source.Length)).ToUpperInvariant(); }

        string NewChallengeId() { return "challenge-" + ++m_Challenges; }

        string Event(string key, JObject r)
        {
            string save;
            switch(key)
            {
                case "SaveData":
                    m_Saves[m_PlayerId ?? ""] = (string)r["save"];
                    break;
                case "LoadData":
                    return new JObject { ["scriptData"] = new JObject { ["save"] = m_Saves.TryGetValue(m_PlayerId ?? "", out save) ? save : "{}" } }.ToString();
                case "MatchmakingAction":
                    JObject answer = Matchmaking((string)r["action"], r["json"] as JObject ?? new JObject());
                    return new JObject { ["scriptData"] = new JObject { ["json"] = answer } }.ToString();
            }
            return "{}";
        }

        JObject Matchmaking(string action, JObject json)
        {
            JObject a = new JObject { ["action"] = action };
            switch(action)
            {
                case "find_opp":
                    string arena = (json["arenas"] as JArray)?.Select(t => (string)t).FirstOrDefault();
                    if((bool?)json["reset"] != false) a["result"] = 0;
                    else if(m_WithOpponent)
                    {
                        a["result"] = 2;
                        a["oppId"] = OppId;
                        a["oppName"] = OppName;
                        a["oppRank"] = OppRank;
                        a["arena"] = arena;
                    }
                    else
                    {
                        a["result"] = 1;
                        a["fakeOpp"] = FakeOppName;
                        a["arena"] = arena;
                        a["timer"] = TurnMillis;
                    }
                    break;
                case "lobby_ready":
                    a["result"] = 1;
                    Push(OpponentReady("LobbyReady"), 0f);
                    break;
                case "deploy_ready":
                    a["result"] = 1;
                    a["timer"] = TurnMillis;
                    Push(OpponentReady("DeployReady"), 0f);
                    JObject game = new JObject { ["player1"] = json["player1"], ["modifiers"] = json["modifiers"] };
                    Push(new JObject
                    {
                        ["@class"] = ".ChallengeStartedMessage",
                        ["challenge"] = new JObject { ["challengeId"] = NewChallengeId(), ["scriptData"] = new JObject { ["game"] = game } }
                    }, 1f);
                    break;
            }
            return a;
        }

        static JObject OpponentReady(string extCode)
        {
            return new JObject
            {
                ["@class"] = ".ScriptMessage",
                ["extCode"] = extCode,
                ["data"] = new JObject { ["data"] = new JObject { ["ready"] = true, ["playerId"] = OppId } }
            };
        }

        /// <summary>Delivered on a frame after the answer, `delay` seconds on, as a server's message.</summary>
        static void Push(JObject message, float delay)
        {
            string json = message.ToString();
            LeanTween.value(0f, 1f, 0f).setDelay(delay).setOnComplete(() => GSHost.Deliver(json));
        }
    }
}
