using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Battleship.Data;

namespace Battleship.View
{
    /// <summary>
    /// The opponent's panel on the match screen: the opponent's name (CPU for the computer) and
    /// commander picture; its PlayerBanner children show the same player.
    /// </summary>
    public class UIOpponentView : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_NameLabel;
        [SerializeField]
        private Image m_CommanderImage;

        private Game m_Game;
        private GamePlayer m_Player;
        // The grid this player shoots at.
        private UIGridView m_TargetGrid;
        private bool m_IsLocal;

        public void Init(Game game, GamePlayer player, UIGridView targetGrid, bool isLocal)
        {
            m_Game = game;
            m_Player = player;
            m_TargetGrid = targetGrid;
            m_IsLocal = isLocal;

            m_NameLabel.text = player.playerdisplayName;
            m_CommanderImage.sprite = ResourceManager.LoadCommanderTexture(player.commanderId + "_THUMB");
            foreach (PlayerBanner banner in GetComponentsInChildren<PlayerBanner>())
                banner.Init(player);
        }
    }
}
