namespace Battleship.Data
{
    /// <summary>
    /// Rows of the results table, in order; each has a "Results/Text/<name>" term.
    /// </summary>
    public enum EResultStats
    {
        None,
        ShotsFired,
        Hits,
        Misses,
        Accuracy,
        ShipsSunk,
        Score
    }
}
