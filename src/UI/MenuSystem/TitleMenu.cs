using Battleship.Data;
using I2.Loc;
using FENLEREN;
using FENLEREN.Debugging;
using TMPro;
using UnityEngine;

namespace Battleship.UI.MenuSystem
{
    public class TitleMenu : Menu<TitleMenu>
    {
        private MenuArgs m_MenuArgs;
        /// <summary>
        /// Args are ignored and m_MenuArgs is never assigned here, so the mode handlers rely on it
        /// being set elsewhere before use.
        /// </summary>
        public static void Show(MenuArgs args = null)
        {
            Menu<TitleMenu>.Open(null);

        }

        protected override void Setup()
        {
        }

        public static void Hide()
        {
            Close();
        }

        public void OnClassicModeSelected()
        {
            m_MenuArgs.SelectedGameMode = EGameMode.Classic;
            MainMenu.Show(m_MenuArgs);
        }

        public void OnCommanderModeSelected()
        {
            m_MenuArgs.SelectedGameMode = EGameMode.Commanders;
            MainMenu.Show(m_MenuArgs);
        }
    }
}
