/*
 * Per-commander statistics for one game mode. Each commander id maps to an int array indexed by
 * EUserStat. GetStat returns -1 for a commander that has never been recorded. Reads and writes
 * enlarge arrays that were saved before newer stats were added. The Get* aggregates scan every
 * commander's array.
 */
using System;
using System.Collections.Generic;
using MGS.Debugging;
using MGS.Extend;
using UnityEngine;

namespace Battleship.Data
{
	[Serializable]
	public class UserStats
    {
        public enum EUserStat
        {
            GamesPlayed,
            GamesWon,
            TotalHits,
            TotalMisses,
            BestAccuracy,
            BestHitStreak,
            FastestGame,                        //seconds
            TotalAreaDestroyed,
            TotalShipsDestroyed,
            LocalGamesPlayed,
            LocalGamesWon,
            MultiplayerGamesPlayed,
            MultiplayerGamesWon,
            BestScore,
            Detections,
            MissionsCompleted,
            /// <summary>
            /// Must stay last, because its value is used as the length of every stats array.
            /// </summary>
            NumUserStats
        }

        /// <summary>
        /// Maps a commander id to that commander's values, one per EUserStat in enum order.
        /// </summary>
        [SerializeField]
        public Dictionary<string, int[]> m_Stats = new Dictionary<string, int[]>();

		public UserStats()
		{
            m_Stats = new Dictionary<string, int[]>();
		}

        /// <summary>
        /// Returns -1 when the commander has no entry. A short array is enlarged before reading.
        /// For example, an array saved with 10 entries and a stat at index 14 is resized to
        /// NumUserStats and zero-filled, so the read returns 0.
        /// </summary>
        public int GetStat(string commanderId, UserStats.EUserStat stat)
        {
            if(m_Stats.ContainsKey(commanderId))
            {
                if(stat.ToInt() >= m_Stats[commanderId].Length)
                {
                    M.LogWarning("Userstats", "stats array outdated");
                    _ResizeStatsArray(commanderId);
                }

                return m_Stats[commanderId][stat.ToInt()];
            }

            return -1;
        }

        /// <summary>
        /// An unknown commander gets a zero-filled array covering every stat before the value is
        /// written.
        /// </summary>
        public void SetStat(string commanderId, EUserStat stat, int value)
        {
            if(!m_Stats.ContainsKey(commanderId))
            {
                m_Stats.Add(commanderId, new int[EUserStat.NumUserStats.ToInt()]);
            }

            if(stat.ToInt() >= m_Stats[commanderId].Length)
            {
                M.LogWarning("Userstats", "stats array outdated");
                _ResizeStatsArray(commanderId);
            }

            m_Stats[commanderId][stat.ToInt()] = value;
        }

        /// <summary>
        /// Copies the old values into a new array of full length, leaving the new entries at 0. It
        /// relies on the old array being no longer than NumUserStats.
        /// </summary>
        private void _ResizeStatsArray(string commanderId)
        {
            var oldArray = m_Stats[commanderId];
            var newArray = new int[EUserStat.NumUserStats.ToInt()];

            for(int i = 0; i < oldArray.Length; i++)
            {
                newArray[i] = oldArray[i];
            }

            m_Stats[commanderId] = newArray;
        }

        /// <summary>
        /// An unknown commander reads as -1, so any value of 0 or more gets stored.
        /// </summary>
        public void SetIfHigher(string commanderId, UserStats.EUserStat stat, int value)
        {
            int intStat = GetStat(commanderId, stat);

            if(value > intStat)
            {
                SetStat(commanderId, stat, value);
            }
        }

        /// <summary>
        /// Returns -1 when there are no commanders. Otherwise it returns the largest value, which
        /// is at least 0 when every stored value is non-negative.
        /// </summary>
        public int GetHighest(EUserStat stat)
        {
            int highest = -1;
            int s = stat.ToInt();

            foreach(var commanderStats in m_Stats.Values)
            {
                // A short old array has no entry for a newer stat: it counts as 0, as GetStat's
                // resize would make it.
                int v = s < commanderStats.Length ? commanderStats[s] : 0;
                if(v > highest)
                {
                    highest = v;
                }
            }

            return highest;
        }

        public void SetIfLower(string commanderId, UserStats.EUserStat stat, int value)
        {
            int intStat = GetStat(commanderId, stat);

            // -1 (unknown commander) and 0 (a zero-filled array) mean no value yet, so any value
            // is stored then.
            if(value < intStat || intStat <= 0)
            {
                SetStat(commanderId, stat, value);
            }
        }

        /// <summary>
        /// Zeros count as values here. For example, commanders holding 0 and 12 give 0. With no
        /// commanders the result is -1.
        /// </summary>
        public int GetLowest(UserStats.EUserStat stat)
        {
            int index = stat.ToInt();
            int lowest = -1;

            foreach(var commanderStats in m_Stats.Values)
            {
                int v = index < commanderStats.Length ? commanderStats[index] : 0;
                if(v < lowest || lowest == -1)
                {
                    lowest = v;
                }
            }

            return lowest;
        }

        /// <summary>
        /// Sums every commander's value, skipping stored -1s. The result is -1 only when there are
        /// no commanders or every value is -1.
        /// </summary>
        public int GetTotal(UserStats.EUserStat stat)
        {
            int total = -1;
            int s = stat.ToInt();

            foreach(var commanderStats in m_Stats.Values)
            {
                var v = s < commanderStats.Length ? commanderStats[s] : 0;

                if(v != -1)
                {
                    if(total == -1)
                    {
                        total = 0;
                    }

                    total += v;
                }
            }

            return total;
        }

        /// <summary>
        /// Starts from 0 for a commander with no entry, so the first call stores 1 and creates that
        /// commander's array.
        /// </summary>
        public void Increment(string commanderId, EUserStat stat)
        {
            var s = GetStat(commanderId, stat);

            if(s == -1)
            {
                s = 0;
            }

            SetStat(commanderId, stat, s + 1);
        }
    }
}
