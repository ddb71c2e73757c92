namespace Battleship.Data
{
    /// <summary>
    /// Who plays the opponent's side of a Game.
    /// </summary>
    public enum EPlayerType
    {
        AI,
        Remote
    }
}
