namespace Battleship.GameLogic.Player
{
    /// <summary>
    /// What the local player's match interface asks for.
    /// </summary>
    public enum EInterfaceAction
    {
        EndTurn
    }
}
