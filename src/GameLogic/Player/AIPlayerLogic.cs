using Battleship.Data;

namespace Battleship.GameLogic.Player
{
    /// <summary>
    /// The computer opponent: it takes no shots and hands each turn straight back.
    /// </summary>
    public class AIPlayerLogic : PlayerLogic
    {
        public AIPlayerLogic(Game game, GamePlayer player) : base(game, player)
        {
        }

        public override void OnTurnStart()
        {
            base.OnTurnStart();
            m_Game.EndTurn();
        }
    }
}
