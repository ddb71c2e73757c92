/*
 * A shot by one player at one grid cell, carried as a game action.
 */
using System;
using Battleship.Data;

namespace Battleship.Data.Action
{
    [Serializable]
    public class ActionSingleShot : GameAction
    {
        public Coord target;

        public ActionSingleShot(string playerId, Coord target)
        {
            this.playerId = playerId;
            this.target = target;
        }
    }
}
