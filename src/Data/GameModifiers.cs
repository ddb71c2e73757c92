using System;

namespace Battleship.Data
{
    /// <summary>
    /// Match rules; public fields, as they travel to the server through JsonUtility.
    /// </summary>
    [Serializable]
    public class GameModifiers
    {
        public bool ChainedShotsEnabled;
        public bool ShowNearMisses;
        public int GridSize;
        public bool DynamicAbilityCosts;
        public EGameMode GameMode;
        public EVariation Variation;
        public int firstPlayerIdx;
        public int AIDiff;
        public bool IsReplay;
    }
}
