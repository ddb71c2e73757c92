using Battleship.Data;

namespace Battleship.View
{
    /// <summary>
    /// The opponent's panel on the match screen: the opponent's name (CPU for the computer) and
    /// commander picture; its PlayerBanner children show the same player.
    /// </summary>
    public class UIOpponentView : UIPlayerView
    {
        public override void Init(Game game, GamePlayer player, UIGridView targetGrid, bool isLocal)
        {
            base.Init(game, player, targetGrid, isLocal);
            foreach (PlayerBanner banner in GetComponentsInChildren<PlayerBanner>())
                banner.Init(player);
        }
    }
}
