using System;

namespace Battleship.Data.Action
{
    /// <summary>
    /// Something a player does in a match, run through Game.ExecuteAction.
    /// </summary>
    [Serializable]
    public abstract class GameAction
    {
        public string playerId;
    }
}
