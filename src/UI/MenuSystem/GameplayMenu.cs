/*
 * Runs the in-match screen. Setup takes the Game from the menu arguments, builds the opponent's
 * offense grid and the local defense grid, and hands the views to the Game's UIGameView and to the
 * local player's logic. Only after that does it start the match through GameController. Update
 * then writes the match timer into the time warning text every frame, and the button handlers
 * forward pause, end turn and early results into the Game. A static disconnect popup reference
 * lets the static show and hide helpers reach the popup without an instance.
 */
using UnityEngine;
using UnityEngine.UI;
using MGS;
using MGS.Debugging;
using MGS.Purchasing;
using MGS.Utils;
using TMPro;
using GameSparks.Api;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using Battleship.Audio;
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.GameLogic.Player;
using Battleship.GameSparks;
using Battleship.View;

namespace Battleship.UI.MenuSystem
{
    public class GameplayMenu : Menu<GameplayMenu>
    {
        #region [members]

        [SerializeField]
        Transform m_PlayerViewTransform;
        [SerializeField]
        Transform m_OffenseGridTransform;
        [SerializeField]
        Transform m_DefenseGridTransform;
        [SerializeField]
        Transform m_OpponentViewTransform;
        [SerializeField]
        Transform m_TurnViewTransform;
        [SerializeField]
        Transform m_InterfaceTransform;
        [SerializeField]
        Transform m_FeedbackTransform;
        [SerializeField]
        Transform m_TimeWarningMask;
        [SerializeField]
        TextMeshProUGUI m_TimeWarningText;

        [SerializeField]
        Button m_PauseButton;
        /// <summary>
        /// Set in Setup from the menu arguments and null until then, which Update checks before it
        /// reads the timer.
        /// </summary>
        Game m_Game;

        MenuArgs m_MenuArgs;
        #endregion

        #region [public methods]

        public static void Show(MenuArgs args)
        {
            M.Log("GameplayMenu", "Show");
            GameplayMenu.Open(args);
        }

        public static void Hide()
        {
            // The disconnect popup's timer is stopped before closing so it does not keep counting
            // after the match screen is gone; the reference is static, so this works from the
            // static call.
            if (m_DCPopup != null)
                m_DCPopup.StopTimer();
            GameplayMenu.Close();
        }

        #endregion

        #region [private methods]


        public void OnPauseClicked()
        {
            SimpleMenu<PauseMenu>.Show();
        }

        public override void OnBackPressed()
        {
            // Pause opens only when the top menu accepts input, so Back does nothing while a
            // non-interactable menu sits on top.
            if (MenuManager.Instance.GetTopMenu().canvasGroup.interactable)
            {
                SimpleMenu<PauseMenu>.Show();
            }
        }

        /// <summary>
        /// To be used only after an ending game was received, not requested
        /// </summary>
        public void OnSkipToResults(bool win)
        {
            // The winner id is the local player's when win is true and the opponent's otherwise;
            // the first argument is always the local player's id.
            var actionEndGame = new ActionEndGame(m_Game.GetLocalPlayer().playerId, win ? m_Game.GetLocalPlayer().playerId : m_Game.GetOpponentForPlayer(m_Game.GetLocalPlayer().playerId).playerId);
            m_Game.ExecuteAction(actionEndGame);
        }

        public void OnEndTurn()
        {
            // Assumes the local player is driven by HumanPlayerLogic; with any other logic type
            // the cast yields null.
            HumanPlayerLogic logic = m_Game.GetLocalPlayer().Logic as HumanPlayerLogic;
            logic.OnSingleInterfaceAction(EInterfaceAction.EndTurn);
            ToggleTimeWarning(false);
        }

        /// <summary>
        /// Static so that the static ShowDCPopup, HideDCPopup and Hide all share one popup across
        /// calls.
        /// </summary>
        private static DisconnectPopup m_DCPopup;
        /// <summary>
        /// Show the disconnect popup and start its timer
        /// </summary>
        public static void ShowDCPopup()
        {
            m_DCPopup = Popup<DisconnectPopup>.Show(new PopupArgs(Utils.GetTranslation("PopUp/Text/LostConnection"), Utils.GetTranslation("PopUp/Text/Reconnect"))) as DisconnectPopup; 
            m_DCPopup.StartTimer();
        }

        public static void HideDCPopup()
        {
            // Only the timer is stopped here; the popup itself stays open.
            if (m_DCPopup != null && m_DCPopup.IsShowing())
                m_DCPopup.StopTimer();
        }

        #endregion

        public void ToggleTimeWarning(bool v)
        {
            m_TimeWarningMask.gameObject.SetActive(v);
            m_TimeWarningText.gameObject.SetActive(v);
        }

        protected override void Setup()
        {
            m_MenuArgs = m_BaseArgs as MenuArgs;

            m_Game = m_MenuArgs.Game;
            if (m_Game != null)
            {
                var thisPlayer = m_Game.GetLocalPlayer();
                var opponentPlayer = m_Game.GetOpponentForPlayer(thisPlayer.playerId);
                var userView = m_PlayerViewTransform.GetComponent<UIPlayerView>();
                var oppView = m_OpponentViewTransform.GetComponent<UIOpponentView>();
                var offenseGridView = m_OffenseGridTransform.GetComponent<UIGridView>();
                var defenseGridView = m_DefenseGridTransform.GetComponent<UIGridView>();
                var turnView = m_TurnViewTransform.GetComponent<UITurnView>();

                // Child 0 of each grid transform is its placeholder; it is handed to the grid
                // before Construct and passed on to the turn view.
                var offensePlaceholder = m_OffenseGridTransform.GetChild(0);
                var defensePlaceholder = m_DefenseGridTransform.GetChild(0);
                offenseGridView.SetGridPlaceholder(offensePlaceholder);
                defenseGridView.SetGridPlaceholder(defensePlaceholder);

                // first init the grids
                offenseGridView.Construct(0, false, opponentPlayer); // opponent grid
                offenseGridView.CreatePlayerFleet(false); // behind the scenes fleet

                // The local player's grid is built second, with its fleet visible (true), unlike
                // the opponent's hidden fleet above.
                defenseGridView.Construct(1, true, thisPlayer);
                defenseGridView.CreatePlayerFleet(true);

                turnView.Init(m_Game, offensePlaceholder, defensePlaceholder);
                userView.Init(m_Game, m_Game.GetLocalPlayer(), offenseGridView, true);
                oppView.Init(m_Game, m_Game.GetOpponentForPlayer(m_Game.GetLocalPlayer().playerId), defenseGridView, false);

                // Registering the views on UIGameView lets game code reach them through the Game
                // instead of through this menu.
                m_Game.UIGameView.PlayerView = userView;
                m_Game.UIGameView.OpponentView = oppView;
                m_Game.UIGameView.OffenseGridView = offenseGridView;
                m_Game.UIGameView.DefenseGridView = defenseGridView;
                m_Game.UIGameView.offenseGridTransform = m_OffenseGridTransform;
                m_Game.UIGameView.defenseGridTransform = m_DefenseGridTransform;
                m_Game.UIGameView.TurnView = turnView;

                m_Game.GetLocalPlayer().Logic.SetUIPlayerInterface(m_InterfaceTransform.GetComponent<UIPlayerInterface>());
                m_Game.GetLocalPlayer().Logic.SetUIPlayerFeedback(m_FeedbackTransform.GetComponent<UIPlayerFeedback>());
                opponentPlayer.SetUIPlayerBanners(oppView.GetComponentsInChildren<PlayerBanner>());

                m_TimeWarningMask.gameObject.SetActive(false);
                m_TimeWarningText.gameObject.SetActive(false);

                // Entering the game comes last, after every view and interface is wired, so the
                // match starts with all UI hooks in place.
                MGS.Singleton<GameController>.Instance.EnterGame(m_Game);
            }
        }

        void Update()
        {
            _UpdateTimer();
        }

        void _UpdateTimer()
        {
            if (m_Game != null)
            {
                // Runs every frame, even while the warning text is hidden, so the text is current
                // the moment it is shown.
                m_TimeWarningText.text = m_Game.matchTimer.FormattedTime();
            }
        }
    }
}
