using Battleship.Data;

namespace Battleship.GameLogic.Player
{
    /// <summary>
    /// The local player: ends its turn from the interface or when the server says time is up.
    /// </summary>
    public class HumanPlayerLogic : PlayerLogic
    {
        public HumanPlayerLogic(Game game, GamePlayer player) : base(game, player)
        {
        }

        public void ForceEndTurn()
        {
            _EndTurn();
        }

        public void OnSingleInterfaceAction(EInterfaceAction action)
        {
            if (action == EInterfaceAction.EndTurn)
            {
                _EndTurn();
            }
        }

        void _EndTurn()
        {
            // Only the player whose turn it is can end it.
            if (m_Game.GetCurrentPlayer() == m_Player)
            {
                m_Game.EndTurn();
            }
        }
    }
}
