/*
 * Keeps the args it was opened with and hands that same object to FleetDeploymentMenu when
 * matchmaking is clicked; the cast leaves it null if the args are another type.
 */
using UnityEngine;
using Battleship.UI.MenuSystem;

namespace Battleship.UI.MenuSystem
{
    public class MatchmakingMenu : Menu<MatchmakingMenu>
    {
        private MenuArgs m_MenuArgs;

        public static void Show(MenuArgs args = null)
        {
            Open(args);
        }

        public static void Hide()
        {
            Close();
        }

        protected override void Setup()
        {
            m_MenuArgs = m_BaseArgs as MenuArgs;
        }

        public void OnMatchmakingClicked()
        {
            FleetDeploymentMenu.Show(m_MenuArgs);
        }
    }
}
