/*
 * Title screen that keeps the MenuArgs it was shown with. Each mode handler writes the chosen game
 * mode into those args and opens MainMenu with the same instance.
 */
using Battleship.Data;
using I2.Loc;
using MGS;
using MGS.Debugging;
using TMPro;
using UnityEngine;

namespace Battleship.UI.MenuSystem
{
    public class TitleMenu : Menu<TitleMenu>
    {
        private MenuArgs m_MenuArgs;
        /// <summary>
        /// Args are handed to Open, and Setup keeps them for the mode handlers.
        /// </summary>
        public static void Show(MenuArgs args = null)
        {
            Menu<TitleMenu>.Open(args);

        }

        protected override void Setup()
        {
            // Casting null gives null, so when the menu is shown without args the mode handlers
            // below have nothing to write into.
            m_MenuArgs = (MenuArgs)m_BaseArgs;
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
