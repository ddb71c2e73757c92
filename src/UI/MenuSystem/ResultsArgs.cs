/*
 * Passes a Game and an optional OpponentInfo to a menu; without an opponent, opponentInfo stays
 * null.
 */
using UnityEngine;
using Battleship.Data;

namespace Battleship.UI.MenuSystem
{
    public class ResultsArgs : Args
    {
        public Game game;
        public OpponentInfo opponentInfo;

        public ResultsArgs(Game g, OpponentInfo oppInfo = null)
        {
            game = g;
            opponentInfo = oppInfo;
        }
    }
}
