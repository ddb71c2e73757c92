/*
 * Deployment step between match setup and play. Setup makes the args' game the current one, builds
 * the local player's grid under the grid view itself and shows that player's fleet. Ready then
 * opens GameplayMenu directly when offline, or waits for the backend's answer in matchmaking.
 */
using Battleship.Data;
using Battleship.GameSparks;
using Battleship.View;
using GameSparks.Core;
using UnityEngine;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// Shows the local fleet placed on the arena's grid; Ready starts the match (online: once
    /// both players are ready and the challenge starts).
    /// </summary>
    public class FleetDeploymentMenu : Menu<FleetDeploymentMenu>
    {
        [SerializeField]
        private UIGridView m_GridView;
        [SerializeField]
        private GameObject m_OppReadyMark;

        private MenuArgs m_MenuArgs;

        public static void Show(MenuArgs args)
        {
            Open(args);
        }

        protected override void Setup()
        {
            m_MenuArgs = m_BaseArgs as MenuArgs;
            GameController.Instance.SetGame(m_MenuArgs.Game);
            var player = m_MenuArgs.Game.GetLocalPlayer();
            m_GridView.SetGridPlaceholder(m_GridView.transform);
            m_GridView.Construct(1, true, player);
            m_GridView.CreatePlayerFleet(true);
            // The opponent's ready mark starts hidden, and SetOppDeployReady shows it when told.
            m_OppReadyMark.SetActive(false);
        }

        public void OnReadyClicked()
        {
            // Only Matchmaking goes through the backend, since fake online matches carry the
            // SinglePlayer variation and start at once.
            if (m_MenuArgs.SelectedVariation == EVariation.Matchmaking)
                GameSparksService.Instance.gsChallengesHandler.SetDeployReady(m_MenuArgs.Game.GetLocalPlayer(), _OnChallengeStarted);
            else
                GameplayMenu.Show(m_MenuArgs);
        }

        public void SetOppDeployReady(bool ready)
        {
            m_OppReadyMark.SetActive(ready);
        }

        void _OnChallengeStarted(int code, GSData data)
        {
            // Any nonzero code leaves the player on this menu.
            if (code == 0)
                GameplayMenu.Show(m_MenuArgs);
        }
    }
}
