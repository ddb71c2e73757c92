namespace Battleship.Data
{
    /// <summary>
    /// Indexes the per-mode slots of Stats, so the order must stay.
    /// </summary>
    public enum EGameMode
    {
        Classic,
        Commanders
    }
}
