/*
 * Init shows the player's display name and the commander thumbnail, whose resource name is the
 * commanderId with "_THUMB" appended, so an id of "c1" loads "c1_THUMB".
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Battleship.Data;

namespace Battleship.View
{
    /// <summary>
    /// A banner naming a player, with the commander's picture.
    /// </summary>
    public class PlayerBanner : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_NameLabel;
        [SerializeField]
        private Image m_CommanderImage;

        public void Init(GamePlayer player)
        {
            m_NameLabel.text = player.playerdisplayName;
            m_CommanderImage.sprite = ResourceManager.LoadCommanderTexture(player.commanderId + "_THUMB");
        }
    }
}
