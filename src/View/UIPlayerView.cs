using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Battleship.Data;

namespace Battleship.View
{
    /// <summary>
    /// The local player's panel on the match screen: display name and commander picture.
    /// </summary>
    public class UIPlayerView : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_NameLabel;
        [SerializeField]
        private Image m_CommanderImage;

        public virtual void Init(Game game, GamePlayer player, UIGridView targetGrid, bool isLocal)
        {
            m_NameLabel.text = player.playerdisplayName;
            m_CommanderImage.sprite = ResourceManager.LoadCommanderTexture(player.commanderId + "_THUMB");
        }
    }
}
