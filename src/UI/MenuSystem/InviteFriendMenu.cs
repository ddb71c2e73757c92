using Battleship.Data;
using Battleship.GameSparks;
using UnityEngine;
using MGS;
using Battleship.UI.MenuSystem;
using Facebook.Unity;

namespace Battleship.UI.MenuSystem
{
    public class InviteFriendMenu : Menu<InviteFriendMenu>
    {
        private MenuArgs m_MenuArgs;

        private TouchScreenKeyboard m_Keyboard;
        private const string PLACEHOLDER = "Friend Lobby Code";

        public static void Show(MenuArgs args = null)
        {
            Open(args);
        }

        protected override void Setup()
        {
            m_MenuArgs = (MenuArgs)m_BaseArgs;
        }

        public static void Hide()
        {
            Close();
        }

        private void Update()
        {
#if UNITY_IOS || UNITY_ANDROID
            if (!Application.isEditor && m_Keyboard != null && m_Keyboard.done && m_Keyboard.status != TouchScreenKeyboard.Status.Visible)
            {
                var lobbyCode = m_Keyboard.text;

                if (!m_Keyboard.wasCanceled && lobbyCode != PLACEHOLDER)
                {
                    MGS.Debugging.M.Log("UI.Menu.InviteFriend", "Input was: " + lobbyCode);
                    m_Keyboard = null;
                    JoinLobby(lobbyCode);
                }
            }

#endif
        }

        private void JoinLobby(string code)
        {
            HeadToHeadMenu.Show(m_MenuArgs);
        }

        public void OnCreateLobbyClicked()
        {
            HeadToHeadMenu.Show(m_MenuArgs, friendCode: "1234");
        }

        public void OnJoinLobbyClicked()
        {
#if UNITY_IOS || UNITY_ANDROID
            if (!Application.isEditor)
                m_Keyboard = TouchScreenKeyboard.Open(PLACEHOLDER, TouchScreenKeyboardType.NumberPad, false, false, false);
            else
                JoinLobby("1234");
#else 
            JoinLobby("1234");
#endif
        }
    }
}
