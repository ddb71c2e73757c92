namespace Battleship.Data
{
    /// <summary>
    /// The other player of an online or simulated match; null for a plain AI match.
    /// </summary>
    public class OpponentInfo
    {
        public string Id;
        public string DisplayName;
        public int Rank;
        public bool IsFakeMPMatch;
    }
}
