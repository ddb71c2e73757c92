using Battleship.Data;

namespace Battleship.GameLogic.Player
{
    /// <summary>
    /// The online opponent: its turn lasts until the turn timer runs out.
    /// </summary>
    public class RemotePlayerLogic : PlayerLogic
    {
        public RemotePlayerLogic(Game game, GamePlayer player) : base(game, player)
        {
        }
    }
}
