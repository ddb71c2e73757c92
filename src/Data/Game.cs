using System.Collections.Generic;
using Battleship.Data.Action;
using Battleship.Data.Descriptor;
using Battleship.GameLogic.Player;
using Battleship.GameSparks;
using Battleship.Missions;
using Battleship.UI.MenuSystem;
using Battleship.View;
using MGS.Debugging;

namespace Battleship.Data
{
    /// <summary>
    /// A match: the local player (players[0]) against an AI or remote opponent, whose turn it is,
    /// the turn count and the turn timer.
    /// </summary>
    public class Game
    {
        private const string TAG = "Data.Game";
        // Seconds left in the local player's turn when the time warning shows.
        private const float WARNING_TIME = 5f;

        public List<GamePlayer> players { get; private set; }
        public int currentTurn { get; private set; }
        public MatchTimer matchTimer { get; private set; }
        public GameModifiers GameModifiers { get; private set; }
        public OpponentInfo OpponentInfo { get; private set; }
        public UIGameView UIGameView { get; set; }
        public GamePlayer winner { get; private set; }

        private int m_CurrentPlayerIdx;
        private bool m_Over;
        private bool m_TimeWarning;

        /// <summary>
        /// oppType is the opponent's kind; both fleets come from the data by commander and mode,
        /// already placed on the arena.
        /// </summary>
        public Game(EPlayerType oppType, GameModifiers modifiers, string arenaId, string commanderId, string oppCommanderId, OpponentInfo opponentInfo)
        {
            GameModifiers = modifiers;
            OpponentInfo = opponentInfo;
            matchTimer = new MatchTimer();

            string localId = GameSparksService.Instance.playerId;
            GamePlayer local = _CreatePlayer(string.IsNullOrEmpty(localId) ? "local" : localId, commanderId, arenaId);
            local.User = AppController.Instance.User;
            local.missionStats = new MissionStats();
            local.Logic = new HumanPlayerLogic(this, local);

            GamePlayer opp = _CreatePlayer(opponentInfo != null && opponentInfo.Id != null ? opponentInfo.Id : "CPU", oppCommanderId, arenaId);
            opp.playerdisplayName = opponentInfo != null ? opponentInfo.DisplayName : Utils.GetTranslation("General/Text/CPU");
            opp.Logic = oppType == EPlayerType.AI ? new AIPlayerLogic(this, opp) : new RemotePlayerLogic(this, opp);

            players = new List<GamePlayer> { local, opp };
        }

        GamePlayer _CreatePlayer(string id, string commanderId, string arenaId)
        {
            var p = new GamePlayer();
            p.playerId = id;
            p.commanderId = commanderId;
            p.ArenaDescId = arenaId;
            p.Fleet = DataStore.LoadFleet(GameModifiers.GameMode == EGameMode.Classic ? commanderId + "_CLA" : commanderId);
            p.PlaceFleet(DataStore.LoadArenaDesc(arenaId));
            return p;
        }

        public GamePlayer GetLocalPlayer()
        {
            return players[0];
        }

        public GamePlayer GetPlayerById(string id)
        {
            return players.Find(p => p.playerId == id);
        }

        public GamePlayer GetOpponentForPlayer(string id)
        {
            return players.Find(p => p.playerId != id);
        }

        public GamePlayer GetCurrentPlayer()
        {
            return players[m_CurrentPlayerIdx];
        }

        /// <summary>
        /// Starts the match: turn 1, the first player from the modifiers, the timer running.
        /// </summary>
        public void Begin()
        {
            M.Log(TAG, "Begin");
            currentTurn = 1;
            m_CurrentPlayerIdx = GameModifiers.firstPlayerIdx;
            matchTimer.ResetTimer();
            GetCurrentPlayer().Logic.OnTurnStart();
        }

        /// <summary>
        /// Passes the turn to the other player; a new turn is counted each time play comes back
        /// to the first player.
        /// </summary>
        public void EndTurn()
        {
            if (m_Over)
            {
                return;
            }

            m_CurrentPlayerIdx = 1 - m_CurrentPlayerIdx;
            if (m_CurrentPlayerIdx == GameModifiers.firstPlayerIdx)
            {
                currentTurn++;
            }
            matchTimer.ResetTimer();
            _ToggleTimeWarning(false);
            GetCurrentPlayer().Logic.OnTurnStart();
        }

        /// <summary>
        /// Runs the turn timer; out of time ends the current player's turn. Called every frame
        /// by GameController.
        /// </summary>
        public void Update(float dt)
        {
            if (matchTimer.Tick(dt))
            {
                M.Log(TAG, "Out of time: " + GetCurrentPlayer().playerId);
                EndTurn();
                return;
            }

            bool warn = matchTimer.running && GetCurrentPlayer() == GetLocalPlayer() && matchTimer.timeLeft <= WARNING_TIME;
            if (warn != m_TimeWarning)
            {
                _ToggleTimeWarning(warn);
            }
        }

        public void ExecuteAction(GameAction action)
        {
            M.Log(TAG, "ExecuteAction " + action.GetType().Name + " by " + action.playerId);
            if (action is ActionEndGame endGame)
            {
                _EndGame(endGame);
            }
            else if (action is ActionSingleShot shot)
            {
                GetPlayerById(shot.playerId).RecordShot(GetOpponentForPlayer(shot.playerId), shot.target);
            }
        }

        void _EndGame(ActionEndGame action)
        {
            m_Over = true;
            winner = GetPlayerById(action.winnerId);
            // The user's stats count the match, as the rate prompt and the profile read them.
            var local = GetLocalPlayer();
            var stats = local.User.GetStats(GameModifiers.GameMode);
            stats.Increment(local.commanderId, UserStats.EUserStat.GamesPlayed);
            if (winner == local) stats.Increment(local.commanderId, UserStats.EUserStat.GamesWon);
            matchTimer.Stop();
            _ToggleTimeWarning(false);
            ResultsMenu.Show(new ResultsArgs(this, OpponentInfo));
        }

        void _ToggleTimeWarning(bool v)
        {
            m_TimeWarning = v;
            if (MenuManager.Instance != null)
            {
                MenuManager.Instance.ToggleTimeWarning(v);
            }
        }
    }
}
