/*
 * Holds one UserStats per game mode and combines their results. The int indexer takes a game mode
 * cast to int. Each combining method asks every mode's UserStats for a value, treats -1 as "no
 * data" and skips it, and returns -1 only when no mode had data. The overloads that take a
 * commander id look at that one commander in each mode. The others use each mode's own aggregate
 * across all commanders.
 */
using System;
using MGS.Debugging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Battleship.Data
{
    [System.Serializable]
    public class Stats
    {
        /// <summary>
        /// Two slots, one per game mode. Length reports this size, which User uses when filling the
        /// slots.
        /// </summary>
        public UserStats[] UserStats = new UserStats[2];

        public Stats()
        {

        }

        public UserStats this[int gameMode]
        {
            get
            {
                return UserStats[gameMode];
            }
            set
            {
                UserStats[gameMode] = value;
            }
        }

        /// <summary>
        /// Takes the largest of the per-mode maximums. For example, modes returning 5 and -1 give
        /// 5; if both return -1, the result is -1.
        /// </summary>
        public int GetHighest(UserStats.EUserStat stat)
        {
            int highest = -1;

            for(int i = 0; i < UserStats.Length; i++)
            {
                var gm = UserStats[i].GetHighest(stat);

                if(gm > highest && gm != -1)
                {
                    highest = gm;
                }
            }

            return highest;
        }

        /// <summary>
        /// Takes the largest value this commander has for the stat across all modes. A mode where
        /// the commander is unknown returns -1 and is skipped.
        /// </summary>
        public int GetHighest(string commanderId, UserStats.EUserStat stat)
        {
            int highest = -1;

            for(int i = 0; i < UserStats.Length; i++)
            {
                var hs = UserStats[i].GetStat(commanderId, stat);

                if(hs > highest && hs != -1)
                {
                    highest = hs;
                }
            }

            return highest;
        }

        /// <summary>
        /// Takes the smallest per-mode minimum. For example, modes returning 3 and 7 give 3, and -1
        /// and 7 give 7.
        /// </summary>
        public int GetLowest(UserStats.EUserStat stat)
        {
            int lowest = -1;

            for(int i = 0; i < UserStats.Length; i++)
            {
                var gm = UserStats[i].GetLowest(stat);

                // A slot that returns -1 has no data and is skipped, as in GetHighest.
                if(gm != -1 && (gm < lowest || lowest == -1))
                {
                    lowest = gm;
                }
            }

            return lowest;
        }

        /// <summary>
        /// Takes this commander's smallest value for the stat across all modes, ignoring modes
        /// where the commander has no entry.
        /// </summary>
        public int GetLowest(string commanderId, UserStats.EUserStat stat)
        {
            int lowest = -1;

            for(int i = 0; i < UserStats.Length; i++)
            {
                var hs = UserStats[i].GetStat(commanderId, stat);

                if(hs != -1 && (hs < lowest || lowest == -1))
                {
                    lowest = hs;
                }
            }

            return lowest;
        }

        /// <summary>
        /// Adds up the per-mode totals. The sum starts at -1 and becomes 0 at the first mode with
        /// data. For example, 3 and -1 give 3, and -1 and -1 stay -1.
        /// </summary>
        public int GetTotal(UserStats.EUserStat stat)
        {
            int total = -1;

            for(int i = 0; i < UserStats.Length; i++)        //gamemodes
            {
                var gm = UserStats[i].GetTotal(stat);

                if(gm != -1)
                {

                    if(total == -1)
                    {
                        total = 0;
                    }

                    total += gm;
                }
            }

            return total;
        }

        /// <summary>
        /// Adds up this commander's value in every mode that knows the commander. If no mode knows
        /// it, the result is -1.
        /// </summary>
        public int GetTotal(string commanderId, UserStats.EUserStat stat)
        {
            int total = -1;

            for(int i = 0; i < UserStats.Length; i++)        //gamemodes
            {
                var gm = UserStats[i].GetStat(commanderId, stat);

                if(gm != -1)
                {

                    if(total == -1)
                    {
                        total = 0;
                    }

                    total += gm;
                }
            }

            return total;
        }

        public int Length
        {
            get { return UserStats.Length; }
        }
    }
}
