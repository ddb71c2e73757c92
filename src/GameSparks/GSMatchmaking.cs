/*
 * Runs the client side of a server-driven matchmaking and lobby sequence over one
 * "MatchmakingAction" GameSparks event, tracking the phase None, FindOpp, LobbyReady, DeployReady
 * and back to None on exit, cancel or challenge start. Each step sends an action name plus JSON.
 * The reply's scriptData.json "action" field routes it to a handler that may retry after three
 * seconds, report through the one stored callback, or cancel. m_RequestSent and m_RequestReceived
 * act as a generation count so that replies and retries from an older step are dropped. Once a
 * challenge id is set, no matchmaking request is sent.
 */
using UnityEngine;
using System;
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


namespace Battleship.GameSparks
{
    public class GSMatchmaking
    {
        private const string TAG = "GS.Matchmaking";

        /// <summary>
        /// None means not matchmaking; Count is never assigned in this class.
        /// </summary>
        public enum EMATCHMAKING { None, FindOpp, LobbyReady, DeployReady, Count };

        public EMATCHMAKING phase { get; private set; }
        public string currentChallengeId { get; private set; }
        /// <summary>
        /// Set only from opponent commander-change messages and cleared at each new search.
        /// </summary>
        public string oppCommander{ get; private set; }

        //=======================================================

        public GSMatchmaking(GSChallenges c)
        {
            m_Challenges = c;
        }

        public void DoMatchmaking(EGameMode gameMode, PlayerModifiers p, Action<int, GSData> callback)
        {
            M.Log(TAG, "DoMatchMaking");

            // A new search forgets the previous opponent's commander and replaces any pending
            // callback.
            oppCommander = null;
            phase = EMATCHMAKING.FindOpp;
            m_Callback = callback;
     
            // Each phase start bumps m_RequestSent and copies it into m_RequestReceived, so the
            // two match until the next start or cancel. Example: both at 3; CancelMatchmaking
            // makes sent 4, so a queued retry or reply checking for equality is ignored.
            m_RequestSent++;
            m_RequestReceived = m_RequestSent;

            // Clearing the challenge id lets _SendMatchMakingRequest send again.
            m_ChallengeId = null;

            // The search identifies the player only by the signed-in id and display name. "reset"
            // true marks a fresh search; retries resend the same data with reset false.
            GSRequestData request = new GSRequestData(JsonUtility.ToJson(new GamePlayer() { playerId = MGS.Singleton<GameSparksService>.Instance.playerId, playerdisplayName = MGS.Singleton<GameSparksService>.Instance.playerDisplayName }));
            GSRequestData json = new GSRequestData();
            json.Add("json", request);
            json.Add("reset", true);
            json.Add("arenas", Utils.GetAvailableArenas());
            json.Add("gameMode", gameMode);

            _SendMatchMakingRequest( "find_opp", json );
        }

        public void ExitLobby(Action<int, GSData> callback)
        {
            M.Log(TAG, "ExitLobby");
            // Exit moves the counters on neither side and keeps m_Callback. The server's
            // exit_lobby reply falls to the default case and is ignored.
            phase = EMATCHMAKING.None;

            GSRequestData json = new GSRequestData();

            _SendMatchMakingRequest( "exit_lobby", json );
        }


        public void ReceivedExitLobby(GSMessage message)
        {
            M.Log( TAG, "ExitLobby message received" );
            // Reacts only while still matchmaking: it cancels, which also notifies the server,
            // then shows a popup whose dismissal returns to the main menu.
            if ( m_Challenges.IsMatchmaking() )
            {
                CancelMatchmaking();
                InfoPopup.ShowPopup( string.Empty, "Opponent left match.", _ForceLobbyExit );
            }
        }

        void _ForceLobbyExit()
        {
            Popup<InfoPopup>.Hide(MenuAnimator.EAnimation.NoOverride);
            MenuManager.Instance.ResetToMainMenu();
        }

        public void SetLobbyReady( PlayerModifiers p, Action<int, GSData> callback)
        {
            M.Log(TAG, "SetLobbyReady");
            phase = EMATCHMAKING.LobbyReady;
            m_Callback = callback;

            m_RequestSent++;
            m_RequestReceived = m_RequestSent;

            GSRequestData json = new GSRequestData();

            _SendMatchMakingRequest( "lobby_ready", json );
        }

        public void ChangeCommander(string commanderId, string oppId)
        {
            M.Log(TAG, "Change commander: " + commanderId );
            GSRequestData data = new GSRequestData();
            data.AddString("commander", commanderId );
            data.AddString("oppId", oppId );
            // Commander changes leave phase, counters and callback untouched; their replies hit
            // the default case.
            _SendMatchMakingRequest( "change_commander", data );
        }

        public void CancelLobbyReady(Action<int, GSData> callback)
        {
            M.Log(TAG, "CancelLobbyReady");
            // Backs out to the search phase. The coroutine stop is global through
            // CoroutineExecutor, not limited to matchmaking.
            phase = EMATCHMAKING.FindOpp;
            m_Callback = callback;

            m_RequestSent++;
            m_RequestReceived = m_RequestSent;

            GSRequestData json = new GSRequestData();

            CoroutineExecutor.Instance.GlobalStopAllCoroutines();

            _SendMatchMakingRequest( "lobby_cancel_ready", json );
        }

        public void SetDeployReady( GamePlayer player,  PlayerModifiers p, Action<int, GSData> callback)
        {
            M.Log(TAG, "SetDeployReady");
            phase = EMATCHMAKING.DeployReady;
            m_Callback = callback;

            m_RequestSent++;
            m_RequestReceived = m_RequestSent;

            GSRequestData json = new GSRequestData();

            // Overwrites the caller's player object with the signed-in id and display name before
            // serializing it.
            player.playerId = MGS.Singleton<GameSparksService>.Instance.playerId; 
            player.playerdisplayName = MGS.Singleton<GameSparksService>.Instance.playerDisplayName;
            json.Add("player1", JsonUtility.ToJson(player) );
            json.Add("modifiers", JsonUtility.ToJson(p) );

            _SendMatchMakingRequest( "deploy_ready", json );
        }

        //===============================================================

        public void ChallengeStarted(GSData gameData)
        {
            M.Log(TAG, "ChallengeStarted");
            // The start message ends matchmaking. The callback gets code 0 and the game data, then
            // is cleared so it fires at most once.
            phase = EMATCHMAKING.None;

            if (m_Callback != null)
            {
                m_Callback(0, gameData);
                m_Callback = null;
            }
        }

        //=======================================================
        // cancel matchmaking
        public void CancelMatchmaking()
        {
            M.Log(TAG, "CancelMatchmaking");
            phase = EMATCHMAKING.None;
            // Only the sent count moves, leaving it one above received. _MatchmakingCallback
            // therefore returns early for any reply until the next phase start.
            m_RequestSent++;

            GSRequestData request = new GSRequestData();
            // The cancel payload carries only the player id.
            string player = JsonUtility.ToJson(new GamePlayer() { playerId = MGS.Singleton<GameSparksService>.Instance.playerId });
            request.Add("player1", player);

            CoroutineExecutor.Instance.GlobalStopAllCoroutines();

            _SendMatchMakingRequest( "cancel_matchmaking", request );
        }

        //=======================================================

        GSChallenges m_Challenges;

        // the matchmaking data sent to server
        GSRequestData m_MatchmakingData;

        // used for multiple matchmaking calls
        int m_RequestSent;
        /// <summary>
        /// Equal to m_RequestSent only between a phase start and the next start or cancel; retries
        /// and replies proceed only while they are equal.
        /// </summary>
        int m_RequestReceived;
        /// <summary>
        /// Last action sent, which _RetryMatchMaking resends.
        /// </summary>
        string m_Request;

        GSData m_OppGSData;
        /// <summary>
        /// The single pending result callback; each phase start replaces it, and challenge start or
        /// cancellation clears it.
        /// </summary>
        Action<int,GSData> m_Callback;
        string m_ChallengeId;


        //=======================================================

        internal void SetChallenge( string challId )
        {
            // Set when a challenge is accepted. From then on _SendMatchMakingRequest sends
            // nothing.
            m_ChallengeId = challId;
        }

        //=======================================================
        void _CancelledMatchMaking( GSData json )
        {
            // Drops the stored retry data and reports code 1 once, then clears the callback.
            m_MatchmakingData = null;
            if (m_Callback != null)
            {
                m_Callback(1, json);
                m_Callback = null;
            }
        }
        //=======================================================

        void _SendMatchMakingRequest(string action, GSRequestData json)
        {
            // With a challenge already accepted, nothing is sent and no callback will follow.
            if ( m_ChallengeId != null )
                return;

            // Stored so _RetryMatchMaking can resend the same action and data.
            m_MatchmakingData = json;
            m_Request = action;

            LogEventRequest req = new LogEventRequest();
            // Fixed at 10 seconds rather than the challenge requestTimeout.
            req.SetMaxResponseTimeInMillis(10000);
            req.SetEventKey("MatchmakingAction");
            req.SetDurable(true);
            req.SetEventAttribute("action", action);
            req.SetEventAttribute("json", json);
            req.SetEventAttribute("challengeShortCode", "StandardChallenge");
            req.SetEventAttribute("minPlayers", 2);
            // A response to a request sent before a later cancel or search is dropped.
            int sent = m_RequestSent;
            req.Send(response =>
                {
                    if ( sent == m_RequestSent )
                        m_Challenges.RequestResponse( response, _MatchmakingCallback, null);
                });     
        }

        void _RetryMatchMaking()
        {
            if ( m_RequestSent == m_RequestReceived )
            {
                M.Log(TAG, "_RetryMatchMaking");
                // This changes the stored data object itself, so the resend carries reset false,
                // unlike the first find_opp.
                m_MatchmakingData.AddBoolean("reset", false );
                _SendMatchMakingRequest( m_Request, m_MatchmakingData );
            }
            else
            {
                M.Log(TAG, "ignored _RetryMatchMaking");
            }


        }

        private void _MatchmakingCallback(int retCode, object[] r)
        {
            M.Log( TAG, "_MatchmakingCallback " + m_RequestSent + "#" + m_RequestReceived );
            // Replies for a superseded step, or any reply after a cancel, are dropped here.
            if ( m_RequestSent != m_RequestReceived )
                return;

            if (retCode == 0)
            {
                LogEventResponse response = r[0] as LogEventResponse;
                M.Log( TAG, response.JSONString );

                GSData data = response.ScriptData.GetGSData("json");

                // Routing uses the action the server echoes back; exit_lobby, change_commander and
                // unknown actions do nothing.
                switch ( data.GetString("action") )
                {
                    case "find_opp":
                        _FindOppResponse( data );
                        break;
                    case "lobby_ready":
                        _LobbyReadyResponse( data );
                        break;
                    case "lobby_cancel_ready":
                        _LobbyCancelReadyResponse( data );
                        break;
                    case "deploy_ready":
                        _DeployReadyResponse( data );
                        break;
                    case "cancel_matchmaking":
                        _CancelResponse( data );
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Any error code is treated as a cancellation: the callback gets 1 with empty
                // data.
                _CancelResponse( new GSData() );
                M.LogErrorF(TAG, "_MatchmakingCallback error code: {0}", retCode);
            }
        }

        //=======================================================
        // opponent has changed commander

        public void ChangeOppCommander(GSMessage json)
        {
            // Opponent messages carry their payload two levels down, under data.data.
            GSData data = json.BaseData.GetGSData("data").GetGSData("data");
            string commanderId = data.GetString("commander");
            string playerId = data.GetString("playerId");

            // Messages about the local player's own change are ignored.
            if (playerId != MGS.Singleton<GameSparksService>.Instance.playerId)
            {
                oppCommander = commanderId;
                var menu = Battleship.UI.MenuSystem.MenuManager.Instance.GetMenu<HeadToHeadMenu>();
                menu.ChangeOppCommander( commanderId );
            }

        }

        public void SetOppLobbyReady(GSMessage json)
        {
            M.Log(TAG, "SetOppLobbyReady");
            GSData data = json.BaseData.GetGSData("data").GetGSData("data");
            string playerId = data.GetString("playerId");
            // The "ready" value must be present; Nullable.Value throws InvalidOperationException
            // when it is missing.
            bool ready = data.GetBoolean("ready").Value;

            if (playerId != MGS.Singleton<GameSparksService>.Instance.playerId)
            {
                var menu = Battleship.UI.MenuSystem.MenuManager.Instance.GetMenu<HeadToHeadMenu>();
                menu.SetOppLobbyReady( ready );
            }
        }

        public void SetOppDeployReady(GSMessage json)
        {
            M.Log(TAG, "SetOppDeployReady");
            GSData data = json.BaseData.GetGSData("data").GetGSData("data");
            string playerId = data.GetString("playerId");
            bool ready = data.GetBoolean("ready").Value;

            if (playerId != MGS.Singleton<GameSparksService>.Instance.playerId)
            {
                var menu = Battleship.UI.MenuSystem.MenuManager.Instance.GetMenu<FleetDeploymentMenu>();
                menu.SetOppDeployReady( ready );
            }
        }

        void _CancelResponse( GSData json )
        {
            M.Log( TAG, "cancel match response" );
            _CancelledMatchMaking( json );
        }

        void _FindOppResponse( GSData json )
        {
            // A missing result becomes -1, which matches no case, so the reply is ignored.
            int result = json.GetInt( "result" ).HasValue ?  json.GetInt( "result" ).Value : -1;
            M.Log( TAG, "find opponent response " + result );
            switch ( result )
            {
                case 0: // nothing found
                    // No opponent yet, so the same request is resent after 3 seconds unless the
                    // step was superseded.
                    CoroutineExecutor.Instance.DelayedExecute( _RetryMatchMaking, 3f );
                break;
                case 1: // fake opp found
                    M.Log( TAG, "cancel match response" );
                    // The callback is told the search ended (code 1) before the menu enters the
                    // fake match.
                    _CancelledMatchMaking( json );
                    _FakeMPMatch( json );
                break;
                case 2: // opp found
                    // Code 0 with the reply data; the callback is not cleared, so a later reply or
                    // ChallengeStarted can call it again.
                    if (m_Callback != null)
                    {
                        m_Callback(0, json);
                    }
                break;
            }
        }

        void _FakeMPMatch( GSData json )
        {
            string fakeOpp = json.GetString("fakeOpp");
            string arena = json.GetString("arena");
            // The timer arrives in milliseconds; 30000 becomes 30 seconds. A missing timer throws.
            float timer = json.GetInt("timer").Value /1000f;

            M.Log( TAG, "fake opp: " + fakeOpp + " arena: " + arena + " timer: " + timer);
            MenuManager.Instance.GetMenu<GameModesMenu>().EnterFakeMPMatch( fakeOpp, arena, timer );
        }


        void _LobbyReadyResponse( GSData json )
        {
            int result = json.GetInt( "result" ).HasValue ?  json.GetInt( "result" ).Value : -1;
            M.Log( TAG, "Set lobby ready response " + result );
            // Only result 1 is success. Any other value, including a missing one (-1), retries
            // lobby_ready after 3 seconds.
            if ( result == 1 )
            {
                if (m_Callback != null)
                {
                    m_Callback(0, json);
                }
            }
            else
            {
                CoroutineExecutor.Instance.DelayedExecute( _RetryMatchMaking, 3f );
            }
        }

        void _LobbyCancelReadyResponse( GSData json )
        {
            // Reports code 0 whatever the reply contains.
            if (m_Callback != null)
                m_Callback(0, json);
        }

        void _DeployReadyResponse( GSData json )
        {
            // A deploy reply arriving after matchmaking ended only sends a cancel to the server.
            if ( m_Challenges.IsMatchmaking() )
            {
                int result = json.GetInt("result").HasValue ? json.GetInt("result").Value : -1;
                M.Log(TAG, "Set deploy ready response " + result);
                // The timer is required here; its milliseconds become seconds on the game's match
                // timer.
                MGS.Singleton<GameController>.Instance.GetGame().matchTimer.SetTimerValue(json.GetInt("timer").Value / 1000f);
                if (result == 0)
                {
                    CoroutineExecutor.Instance.DelayedExecute(_RetryMatchMaking, 3f);
                }
                else if (result == 2)
                {
                    InfoPopup.ShowPopup(string.Empty, "Opponent left match.", _ForceLobbyExit);
                    CancelMatchmaking();
                }
            }
            else
            {
                CancelMatchmaking();
            }
        }
    }
}
