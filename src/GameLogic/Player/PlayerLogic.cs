using Battleship.Data;
using Battleship.UI;
using Battleship.View;
using MGS.Debugging;

namespace Battleship.GameLogic.Player
{
    /// <summary>
    /// Drives one GamePlayer in a Game; the match screen hands it its interface and feedback.
    /// </summary>
    public abstract class PlayerLogic
    {
        protected const string TAG = "GameLogic.Player";

        protected Game m_Game;
        protected GamePlayer m_Player;

        private UIPlayerInterface m_UIPlayerInterface;
        private UIPlayerFeedback m_UIPlayerFeedback;

        protected PlayerLogic(Game game, GamePlayer player)
        {
            m_Game = game;
            m_Player = player;
        }

        public UIPlayerInterface GetUIPlayerInterface()
        {
            return m_UIPlayerInterface;
        }

        public void SetUIPlayerInterface(UIPlayerInterface uiPlayerInterface)
        {
            m_UIPlayerInterface = uiPlayerInterface;
        }

        public void SetUIPlayerFeedback(UIPlayerFeedback uiPlayerFeedback)
        {
            m_UIPlayerFeedback = uiPlayerFeedback;
        }

        /// <summary>
        /// Called by the Game when the turn passes to this player.
        /// </summary>
        public virtual void OnTurnStart()
        {
            M.LogF(TAG, "Turn {0}: {1}", m_Game.currentTurn, m_Player.playerId);
        }
    }
}
