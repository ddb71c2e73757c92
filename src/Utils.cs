using System;
using System.Collections.Generic;
using Battleship.Data;
using I2.Loc;
using MGS.Purchasing;
using UnityEngine;

namespace Battleship
{
    public static class Utils
    {
        /// <summary>
        /// Five ranks share a badge; ranks past the last badge keep the last one.
        /// </summary>
        private static readonly string[] s_BadgeNames = { "Ensign", "Lieutenant", "Captain", "Admiral" };
        private const int RANKS_PER_BADGE = 5;

        /// <summary>
        /// A term missing from the translations gives the term itself.
        /// </summary>
        public static string GetTranslation(string key, bool fixForRTL = true)
        {
            string translation = LocalizationManager.GetTranslation(key, fixForRTL);
            return translation ?? key;
        }

        public static string[] GetAvailableArenas()
        {
            return _GetAvailable(DataStore.ListPossibleArenas(), "arena_");
        }

        public static string[] GetAvailableCommanders()
        {
            return _GetAvailable(DataStore.ListPossibleCommanders(), "commander_");
        }

        /// <summary>
        /// An id is available when the store sells no product for it or the player owns it.
        /// </summary>
        private static string[] _GetAvailable(string[] ids, string productPrefix)
        {
            List<string> available = new List<string>();

            foreach(string id in ids)
            {
                ProductMetadata meta = IAPController.Instance.GetProductMetadata(productPrefix + id.ToLower());
                if(meta == null || IAPController.Instance.IsOwned(meta))
                {
                    available.Add(id);
                }
            }

            return available.ToArray();
        }

        public static string GetBadgeNameForRank(int rank)
        {
            int badge = Mathf.Clamp((rank - 1) / RANKS_PER_BADGE, 0, s_BadgeNames.Length - 1);
            return s_BadgeNames[badge];
        }

        /// <summary>
        /// 1 to 5 within the rank's badge.
        /// </summary>
        public static int GetBadgeStarsForRank(int rank)
        {
            return (rank - 1) % RANKS_PER_BADGE + 1;
        }

        /// <summary>
        /// Overshoots 1, dips below it, then settles at 1.
        /// </summary>
        public static AnimationCurve GetAnimationCurveBounce()
        {
            return new AnimationCurve(
                new Keyframe(0f, 0f),
                new Keyframe(0.6f, 1.15f),
                new Keyframe(0.8f, 0.95f),
                new Keyframe(1f, 1f));
        }

        public static T ParseEnum<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value);
        }
    }
}
