/*
 * Fronts the GameSparks challenge flow for one match by owning a GSMatchmaking, a
 * GSChallengeActions and a GSChallengeMessages, each given this instance, and forwarding UI calls
 * and incoming server messages to them. Challenge create, accept and update requests all return
 * through RequestResponse, which turns a response into a 0/1 code plus an argument array.
 * currentChallengeId is set when a challenge is created, accepted or started, and cleared when a
 * new search begins; UpdateChallenge does nothing while it is empty. Modifiers and the local
 * GamePlayer are stored by earlier calls and later serialized into lobby, deploy and accept
 * requests.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GameSparks.Api;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using MGS;
using MGS.Debugging;
using MGS.Utils;
using Battleship.Data;
using Battleship.UI.MenuSystem;
using Newtonsoft.Json;

namespace Battleship.GameSparks
{
    //=======================================================
    // Challenges

    public class GSChallenges
    {
        private const string TAG = "GS.Challenges";

        //=======================================================

        public int requestTimeout { get; private set; }
        /// <summary>
        /// Holds the challenge this client is in. It is empty from DoMatchmaking until a create
        /// reply, an accepted issue message or a started message supplies an id.
        /// </summary>
        public string currentChallengeId { get; private set; }
        /// <summary>
        /// Read from matchmaking, which sets it from opponent commander-change messages and clears
        /// it at each new search.
        /// </summary>
        public string oppCommander{ get { return m_Matchmaking.oppCommander; } }

        //=======================================================

        public GSChallenges(int timeout)
        {
            // Milliseconds passed to SetMaxResponseTimeInMillis on create and accept requests;
            // matchmaking requests use their own fixed 10000.
            requestTimeout = timeout;
            currentChallengeId = null;

            m_ChallengeMessages = new GSChallengeMessages();
            m_ChallengeMessages.Init(this);

            m_Matchmaking = new GSMatchmaking(this);
            m_Actions = new GSChallengeActions(this);
        }

        //=======================================================

        private GSChallengeMessages m_ChallengeMessages;
        /// <summary>
        /// Set only by CreateChallenge. SetLobbyReady writes arena, fleet and commander into it,
        /// and DoMatchmaking and SetDeployReady pass it on, so those calls rely on it having been
        /// set first.
        /// </summary>
        private PlayerModifiers m_PlayerModifiers;
        private GameModifiers m_GameModifiers;
        private GSMatchmaking m_Matchmaking;
        private GSChallengeActions m_Actions;
        /// <summary>
        /// Local player, set by SetGamePlayer or SetDeployReady. It is serialized as player2 when
        /// accepting a challenge and compared with the current player when time runs out.
        /// </summary>
        private GamePlayer m_Player;

        //=======================================================

        public void SetOnActionRequestCallback(Action<GSMessage> callback)
        {
            m_Actions.SetOnActionRequestCallback(callback);
        }


        /// <summary>
        /// The code is 0 on success and 1 when HasErrors, in which case the error JSON is logged.
        /// When responseBody is given it receives [response, callback, args...] and must call
        /// callback itself; otherwise callback receives [response, args...]. For example, a failed
        /// create request with no args calls _CreateChallengeCallback(1, [response]). With both
        /// delegates null, only the log happens.
        /// </summary>
        public void RequestResponse(GSTypedResponse response, Action<int, object[] > callback, Action<int,object[]> responseBody, params object[] args )
        {
            int ret = 1;
            if ( response.HasErrors )
            {
                M.LogError( TAG, response.JSONString );
            }
            else
            {
                ret = 0;
            }

            // responseBody takes priority, and callback is then not called from here.
            if (responseBody != null)
            {
                List<object> p = new List<object>();
                p.Add( response );
				p.Add( callback );
                p.AddRange( args );
                responseBody(ret,p.ToArray());
            }
            else if (callback != null)
            {
                List<object> p = new List<object>();
                p.Add(response);
                p.AddRange(args);
                callback(ret, p.ToArray());
            }
        }

        //=======================================================
        // hooks 

        public void ReceivedExitLobby(GSMessage message)
        {
            m_Matchmaking.ReceivedExitLobby(message);
        }

        //=======================================================

        public void ReceivedResetTimer( GSMessage message )
        {
            M.Log(TAG, "ReceivedResetTimer");
            var game = MGS.Singleton<GameController>.Instance.GetGame();
            // A server reset message restarts the local match timer of the game held by
            // GameController.
            game.matchTimer.ResetTimer();
        }

        public void ReceivedOutOfTime(GSMessage message)
        {
            M.Log(TAG, "ReceivedOutOfTime");
            var game = MGS.Singleton<GameController>.Instance.GetGame();
            var player = game.GetCurrentPlayer();

            // Out-of-time messages during the other player's turn are ignored here.
            if (player == m_Player)
            {
                // The timer is synced to the server time in the message before the turn is ended.
                // The cast then requires m_Player.Logic to be a HumanPlayerLogic, or it throws
                // InvalidCastException.
                game.matchTimer.SyncGSTime(message);
                ((Battleship.GameLogic.Player.HumanPlayerLogic)m_Player.Logic).ForceEndTurn();
            }
        }

        //=======================================================

        public void ReceivedChangeOppCommander(GSMessage message)
        {
            m_Matchmaking.ChangeOppCommander(message);    
        }

        public void ReceivedOppLobbyReady(GSMessage message)
        {
            m_Matchmaking.SetOppLobbyReady(message);
        }

        public void ReceivedOppDeployReady(GSMessage message)
        {
            m_Matchmaking.SetOppDeployReady(message);
        }

        public void ChangeCommander(string id, string oppId)
        {
            m_Matchmaking.ChangeCommander(id, oppId);
        }

        //=======================================================

        public void ExitLobby(Action<int, GSData> callback)
        {
            M.Log(TAG, "ExitLobby");
            m_Matchmaking.ExitLobby(callback);
        }

        //=======================================================
        // Challenges API

        public void AcceptChallengeRequest(ChallengeIssuedMessage obj)
        {
            M.Log(TAG, "AcceptChallengeRequest");

            // A null or erroneous issue message is only logged; no accept is sent and
            // currentChallengeId stays as it was.
            if (obj == null || obj.HasErrors)
            {
                M.LogErrorF(TAG, "AcceptChallengeRequest errors: {0}", obj != null ? obj.Errors.JSON : "null");
            }
            else
            {
                string challengeId = obj.Challenge.ChallengeId;
                M.Log(TAG, "accepted challenge: " + challengeId);

                currentChallengeId = challengeId;
                // Once matchmaking holds a challenge id, its _SendMatchMakingRequest sends nothing
                // further.
                m_Matchmaking.SetChallenge(challengeId);

                AcceptChallengeRequest request = new AcceptChallengeRequest();

                GSRequestData scriptData = new GSRequestData();
                GSRequestData data = new GSRequestData();
                // The payload nests as {"json": {"player2": <player as a JSON string>}};
                // JsonUtility produces a string, so the player arrives as text inside the data.
                data.Add("player2", JsonUtility.ToJson(m_Player));
                scriptData.Add("json", data);


                request.SetChallengeInstanceId(challengeId);
                request.SetScriptData(scriptData);
                request.SetMaxResponseTimeInMillis(requestTimeout);
                // Marked durable, like the GameUpdate event below.
                request.SetDurable(true);

                request.Send((response) =>
                    {
                        RequestResponse( response, _AcceptChallengeCallback, null );
                    });
            }
        }

        internal void SetGamePlayer(GamePlayer p)
        {
            m_Player = p;
        }

        /// <summary>
        /// Only logs the outcome; success needs no further step here.
        /// </summary>
        void _AcceptChallengeCallback(int retCode, object[] r)
        {
            M.Log(TAG, "_AcceptChallengeCallback");

            if (retCode == 0)
            {
            }
            else
            {
                M.LogErrorF(TAG, "_AcceptChallengeCallback error code: {0}", retCode );
            }
        }

        //=======================================================
        // callbacks

        public void ChallengeStarted(ChallengeStartedMessage obj)
        {
            M.Log(TAG, "ChallengeStarted");
            currentChallengeId = obj.Challenge.ChallengeId;
            // Reads challenge.scriptData.game from the message's raw data; matchmaking ends its
            // phase and hands this data to its pending callback.
            GSData gameData = obj.BaseData.GetGSData("challenge").GetGSData("scriptData").GetGSData("game");
            m_Matchmaking.ChallengeStarted(gameData);
        }

        //=======================================================

        public struct ChallengeConfig
        {
            public string shortCode;
            public string accessType;
            public int gridSize;
            public DateTime expiryTime;
            public DateTime endTime;
            public List<string> opponentIds;
            public GameModifiers modifiers;
        }



        /// <summary>
        /// Builds a fixed configuration: StandardChallenge, PUBLIC, grid 10, no named opponents,
        /// and end and expiry one day after local now. _CreateChallenge does not read gridSize.
        /// </summary>
        ChallengeConfig _GetChallengeConfig(GameModifiers modifiers)
        {
            ChallengeConfig config = new ChallengeConfig();
            config.shortCode = "StandardChallenge";
            config.accessType = "PUBLIC";
            config.gridSize = 10;
            config.opponentIds = null;

            config.modifiers = modifiers;

            // DateTime.Now is local time, and each line reads it separately, so the two times can
            // differ by a few ticks.
            config.endTime = DateTime.Now + TimeSpan.FromDays(1);
            config.expiryTime = DateTime.Now + TimeSpan.FromDays(1);

            return config;
        }

        /// <summary>
        /// Both modifier sets are stored before the request so later lobby, deploy and matchmaking
        /// calls can reuse them.
        /// </summary>
        public void CreateChallenge(GameModifiers modifiers, PlayerModifiers playerModifiers)
        {
            m_GameModifiers = modifiers;
            m_PlayerModifiers = playerModifiers;
            _CreateChallenge(_GetChallengeConfig(modifiers));
        }


        void _CreateChallenge(ChallengeConfig config)
        {
            GSRequestData scriptData = new GSRequestData();
            // The script data carries two JSON strings: the game modifiers under "modifiers" and
            // the player modifiers under "player1".
            scriptData.Add("modifiers", JsonUtility.ToJson(config.modifiers));
            scriptData.Add("player1", JsonUtility.ToJson(m_PlayerModifiers));

            CreateChallengeRequest request = new CreateChallengeRequest();
            request.SetChallengeShortCode(config.shortCode);
            request.SetAccessType(config.accessType);
            request.SetEndTime(config.endTime);
            request.SetExpiryTime(config.expiryTime);
            // opponentIds is null from _GetChallengeConfig, so no users are named.
            request.SetUsersToChallenge(config.opponentIds);
            request.SetScriptData(scriptData);
            request.SetMaxResponseTimeInMillis(requestTimeout);
            request.Send((response) =>
                {
                    RequestResponse( response, _CreateChallengeCallback, null );
                });
        }

        void _CreateChallengeCallback(int retCode, object[] r)
        {
            M.Log(TAG, "_CreateChallengeCallback");

            if (retCode == 0)
            {
                // r[0] is the response because RequestResponse always places it first; the new id
                // is read from challengeInstanceId in its base data.
                CreateChallengeResponse response = r[0] as CreateChallengeResponse;
                currentChallengeId = response.BaseData.GetString("challengeInstanceId");
                M.LogF(TAG, "current challenge is {0}", currentChallengeId);
            }
            else
            {
                M.LogErrorF(TAG, "_CreateChallengeCallback error code: {0}", retCode );
            }
        }

        //=======================================================
        // matchmaking calls

        public void DoMatchmaking( EGameMode gameMode, Action<int, GSData> callback)
        {
            M.Log(TAG, "DoMatchMaking");
            // Cleared before searching so UpdateChallenge cannot report on a previous challenge.
            currentChallengeId = null;
            m_Matchmaking.DoMatchmaking( gameMode, m_PlayerModifiers, callback);
        }

        //=======================================================
        // cancel matchmaking

        public void CancelMatchmaking()
        {
            M.Log(TAG, "CancelMatchmaking");
            m_Matchmaking.CancelMatchmaking();
        }

        //=======================================================

        public void SetLobbyReady( string arenaId, string playerCommanderId, string playerFleetId, Action<int, GSData> callback)
        {
            M.Log(TAG, "SetLobbyReady");
            // Lobby ready is accepted only while searching for an opponent. In any other phase a
            // warning is logged and nothing is sent. The chosen arena, fleet and commander are
            // written into m_PlayerModifiers before the request.
            if ( m_Matchmaking.phase == GSMatchmaking.EMATCHMAKING.FindOpp )
            {
                m_PlayerModifiers.arenaDesc = arenaId;
                m_PlayerModifiers.fleetDesc = playerFleetId;
                m_PlayerModifiers.commanderId = playerCommanderId;
                m_Matchmaking.SetLobbyReady( m_PlayerModifiers, callback);
            }
            else
            {
                M.LogWarning(TAG, "SetLobbyReady invalid state: " + m_Matchmaking.phase );
            }
        }

        public void CancelLobbyReady(Action<int, GSData> callback)
        {
            M.Log(TAG, "CancelLobbyReady");
            // Unlike SetLobbyReady and SetDeployReady, this does not check the phase.
            m_Matchmaking.CancelLobbyReady( callback );
        }

        public void SetDeployReady( GamePlayer player, Action<int, GSData> callback)
        {
            M.Log(TAG, "SetDeployReady");
            // Deploy ready is accepted only after lobby ready. The player is stored so the
            // out-of-time handling and later accepts use the same object.
            if ( m_Matchmaking.phase == GSMatchmaking.EMATCHMAKING.LobbyReady )
            {
                m_Player = player;
                m_Matchmaking.SetDeployReady( player, m_PlayerModifiers, callback);
            }
            else
            {
                M.LogWarning(TAG, "SetDeployReady invalid state: " + m_Matchmaking.phase );
            }
        }

        //=======================================================

        public void UpdateChallenge(Action<int, System.Object[]> callback)
        {
            // Without a challenge id this returns without calling callback.
            if ( string.IsNullOrEmpty( currentChallengeId ) )
                return;

            LogEventRequest req = new LogEventRequest();
            req.SetEventKey("GameUpdate");
            req.SetDurable(true);
            req.SetEventAttribute("cid", currentChallengeId);
            req.Send((response) =>
                {
                    // callback receives [response] only, since no args are passed.
                    RequestResponse( response, callback, null );
                } );     
        }

        //=======================================================
        // round based action queue

        public void DoActionRequest(string cid, string actionId, string json, Action<int,object[]> callback)
        {
            M.Log(TAG, "DoActionRequest " + cid + " " + actionId );
            m_Actions.DoActionRequest( cid, actionId, json, callback );
        }

        public void ReceivedActionRequest(GSMessage message)
        {
            m_Actions.ReceivedActionRequest( message );
        }

        public void SendAckRequest(string cid, string mid, int midx)
        {
            M.Log(TAG, "SendAckRequest " + cid + " " + mid );
            m_Actions.SendAckRequest( cid, mid, midx ); 
        }

        //=======================================================

        public bool IsMatchmaking()
        {
            // True in FindOpp, LobbyReady and DeployReady. Matchmaking returns to None on exit, on
            // cancel and when the challenge starts.
            return m_Matchmaking.phase != GSMatchmaking.EMATCHMAKING.None;
        }

        public delegate void OnActionRequestDelegate(GSMessage message);
    }
}
