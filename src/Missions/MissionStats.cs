/*
 * Turns one finished match into per-mission increments. EndGame works out whether the local player
 * won and whether the match counts as multiplayer, then stores a 0 or 1 for each current mission.
 * The indexer hands those values to MissionSystem.FinishedGame through player.missionStats.
 */
using System.Collections.Generic;
using Battleship.Data;

namespace Battleship.Missions
{
    /// <summary>
    /// What one match gave each current mission, by mission key.
    /// </summary>
    public class MissionStats
    {
        private Dictionary<string, int> m_Progress = new Dictionary<string, int>();

        public int this[Mission mission]
        {
            get
            {
                int value;
                // A mission missing from the last EndGame reads as 0, and so does any mission
                // before the first EndGame.
                return m_Progress.TryGetValue(mission.key, out value) ? value : 0;
            }
        }

        /// <summary>
        /// Counts for the local player; stats that a match does not give stay at 0.
        /// </summary>
        public void EndGame(Game game)
        {
            bool won = game.winner == game.GetLocalPlayer();
            // A fake online match has the SinglePlayer variation yet counts here as multiplayer,
            // so winning it gives MultiplayerGamesWon 1 and LocalGamesWon 0.
            bool multiplayer = game.GameModifiers.Variation != EVariation.SinglePlayer
                || (game.OpponentInfo != null && game.OpponentInfo.IsFakeMPMatch);

            // Cleared first so counts from an earlier match never carry over.
            m_Progress.Clear();
            foreach(Mission mission in MissionSystem.Instance.GetMissions())
            {
                m_Progress[mission.key] = _Count(mission.stat, won, multiplayer);
            }
        }

        private static int _Count(UserStats.EUserStat stat, bool won, bool multiplayer)
        {
            switch(stat)
            {
                case UserStats.EUserStat.GamesPlayed:
                    return 1;
                case UserStats.EUserStat.GamesWon:
                    return won ? 1 : 0;
                case UserStats.EUserStat.LocalGamesPlayed:
                    return multiplayer ? 0 : 1;
                case UserStats.EUserStat.LocalGamesWon:
                    return !multiplayer && won ? 1 : 0;
                case UserStats.EUserStat.MultiplayerGamesPlayed:
                    return multiplayer ? 1 : 0;
                case UserStats.EUserStat.MultiplayerGamesWon:
                    return multiplayer && won ? 1 : 0;
                default:
                    return 0;
            }
        }
    }
}
