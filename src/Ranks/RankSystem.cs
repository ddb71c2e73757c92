using Newtonsoft.Json;
using UnityEngine;

namespace Battleship.Ranks
{
    /// <summary>
    /// Ranks start at 1; the data file holds the total stars needed to reach each rank in turn.
    /// </summary>
    public static class RankSystem
    {
        private static int[] s_StarsForRank;

        private static int[] StarsForRank
        {
            get
            {
                if(s_StarsForRank == null)
                {
                    s_StarsForRank = JsonConvert.DeserializeObject<int[]>(Resources.Load<TextAsset>("Data/Ranks").text);
                }
                return s_StarsForRank;
            }
        }

        public static int GetRankFromStars(int stars)
        {
            int rank = 1;
            while(rank < StarsForRank.Length && stars >= StarsForRank[rank])
            {
                rank++;
            }
            return rank;
        }

        /// <summary>
        /// Past the last rank each step costs what the last one did, so a bar still has a goal.
        /// </summary>
        public static int GetStarsForRank(int rank)
        {
            int last = StarsForRank.Length - 1;
            if(rank <= last + 1)
            {
                return StarsForRank[Mathf.Max(rank, 1) - 1];
            }
            return StarsForRank[last] + (rank - 1 - last) * (StarsForRank[last] - StarsForRank[last - 1]);
        }

        public static bool IsRankUp(int oldStars, int newStars, out int rank)
        {
            rank = GetRankFromStars(newStars);
            return rank > GetRankFromStars(oldStars);
        }
    }
}
