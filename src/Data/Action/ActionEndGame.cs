using System;

namespace Battleship.Data.Action
{
    /// <summary>
    /// Ends the match; sent by the local player, naming the winner.
    /// </summary>
    [Serializable]
    public class ActionEndGame : GameAction
    {
        public string winnerId;

        public ActionEndGame(string localId, string winnerId)
        {
            playerId = localId;
            this.winnerId = winnerId;
        }
    }
}
