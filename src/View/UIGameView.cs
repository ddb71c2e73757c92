using UnityEngine;
using Battleship.Data;

namespace Battleship.View
{
    /// <summary>
    /// The match screen's views of one Game, registered by GameplayMenu before the match starts.
    /// </summary>
    public class UIGameView
    {
        private Game m_Game;

        public UIPlayerView PlayerView { get; set; }
        public UIOpponentView OpponentView { get; set; }
        public UIGridView OffenseGridView { get; set; }
        public UIGridView DefenseGridView { get; set; }
        public UITurnView TurnView { get; set; }
        public Transform offenseGridTransform;
        public Transform defenseGridTransform;

        public UIGameView(Game game)
        {
            m_Game = game;
        }
    }
}
