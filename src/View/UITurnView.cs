using UnityEngine;
using TMPro;
using Battleship.Data;

namespace Battleship.View
{
    /// <summary>
    /// Shows whose turn it is and the turn timer, refreshed every frame, and sits over the grid
    /// being shot at: the offense grid on the local player's turn, the defense grid otherwise.
    /// </summary>
    public class UITurnView : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_TurnLabel;
        [SerializeField]
        private TextMeshProUGUI m_TimerLabel;

        private Game m_Game;
        private Transform m_OffensePlaceholder;
        private Transform m_DefensePlaceholder;

        public void Init(Game game, Transform offensePlaceholder, Transform defensePlaceholder)
        {
            m_Game = game;
            m_OffensePlaceholder = offensePlaceholder;
            m_DefensePlaceholder = defensePlaceholder;
            Update();
        }

        void Update()
        {
            if (m_Game == null)
                return;

            bool localTurn = m_Game.GetCurrentPlayer() == m_Game.GetLocalPlayer();
            m_TurnLabel.text = Utils.GetTranslation(localTurn ? "Gameplay/Text/YourTurn" : "Gameplay/Text/OpponentTurn");
            m_TimerLabel.text = m_Game.matchTimer.FormattedTime();
            transform.position = (localTurn ? m_OffensePlaceholder : m_DefensePlaceholder).position;
        }
    }
}
