/*
 * Polls GS.Available each frame and, when it changes, stores it in connected. During a matchmaking
 * match with the gameplay menu open, it then shows or hides the disconnect popups.
 */
using Battleship.Data;
using Battleship.UI.MenuSystem;
using GameSparks.Core;
using MGS;
using MGS.Debugging;

namespace Battleship
{
    /// <summary>
    /// Tracks whether the backend can be reached.
    /// </summary>
    public class ConnectionManager : Singleton<ConnectionManager>
    {
        private const string TAG = "ConnectionManager";

        public bool connected;

        private void Update()
        {
            // Acting only on a change keeps the popup from being shown again every frame while the
            // connection stays down.
            if(connected != GS.Available)
            {
                connected = GS.Available;
                M.Log(TAG, "connected: " + connected);
                _UpdateMatchPopup();
            }
        }

        // An online match waits on the disconnect popup while the connection is lost.
        void _UpdateMatchPopup()
        {
            // The menu check comes first, so the game's variation is only read while a
            // GameplayMenu is open.
            if(MenuManager.Instance.GetMenu<GameplayMenu>() == null || GameController.Instance.GetGame().GameModifiers.Variation != EVariation.Matchmaking)
                return;
            if(!connected)
                GameplayMenu.ShowDCPopup();
            else
            {
                GameplayMenu.HideDCPopup();
                // On reconnect, both the gameplay menu's popup and any DisconnectPopup are hidden.
                Popup<DisconnectPopup>.Hide(MenuAnimator.EAnimation.NoOverride);
            }
        }

        public void LostConnectionPopup()
        {
            InfoPopup.ShowPopup(Utils.GetTranslation("PopUp/Text/LostConnection"),
                Utils.GetTranslation("PopUp/Text/CheckConnection"), null);
        }
    }
}
