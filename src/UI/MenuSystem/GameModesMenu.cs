/*
 * Second step of the menu flow. It records the chosen mode in the shared MenuArgs and routes on
 * the variation already stored there: to ArenaSelectionMenu, to InviteFriendMenu, or to a
 * matchmaking request whose callback fills in the opponent and arena before opening
 * HeadToHeadMenu. EnterFakeMPMatch skips the mode choice and opens HeadToHeadMenu itself.
 */
using Battleship.Data;
using Battleship.GameSparks;
using GameSparks.Core;
using MGS.Debugging;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// Classic or Commanders; then, by the variation chosen in the main menu, the arena choice,
    /// the friend lobby or matchmaking.
    /// </summary>
    public class GameModesMenu : Menu<GameModesMenu>
    {
        private const string TAG = "UI.GameModesMenu";

        private MenuArgs m_MenuArgs;

        public static void Show(MenuArgs args)
        {
            Open(args);
        }

        protected override void Setup()
        {
            m_MenuArgs = m_BaseArgs as MenuArgs;
        }

        public void OnClassicClicked()
        {
            _SelectMode(EGameMode.Classic);
        }

        public void OnCommandersClicked()
        {
            _SelectMode(EGameMode.Commanders);
        }

        /// A simulated online match: the opponent is played by the computer under the given name.
        public void EnterFakeMPMatch(string oppName, string arenaId, float turnTime)
        {
            M.Log(TAG, "EnterFakeMPMatch " + oppName);
            // The fake opponent uses the name as its id and takes the user's own rank, and
            // IsFakeMPMatch is the flag MissionStats checks to count the match as multiplayer.
            m_MenuArgs.OpponentInfo = new OpponentInfo { Id = oppName, DisplayName = oppName, Rank = AppController.Instance.User.rank, IsFakeMPMatch = true };
            // The variation is set to SinglePlayer so that deployment starts play without going
            // through the backend.
            m_MenuArgs.SelectedVariation = EVariation.SinglePlayer;
            m_MenuArgs.SelectedArenaId = arenaId;
            m_MenuArgs.TurnTime = turnTime;
            HeadToHeadMenu.Show(m_MenuArgs);
        }

        void _SelectMode(EGameMode mode)
        {
            m_MenuArgs.SelectedGameMode = mode;
            switch (m_MenuArgs.SelectedVariation)
            {
                case EVariation.SinglePlayer:
                    ArenaSelectionMenu.Show(m_MenuArgs);
                    break;
                case EVariation.InviteFriend:
                    InviteFriendMenu.Show(m_MenuArgs);
                    break;
                case EVariation.Matchmaking:
                    // The popup opens before the request so that its Cancel button can call
                    // CancelMatchmaking while the search runs.
                    MatchmakingPopup.Show(new PopupArgs(Utils.GetTranslation("PopUp/Title/Matchmaking"), Utils.GetTranslation("PopUp/Text/Matchmaking")));
                    GameSparksService.Instance.gsChallengesHandler.DoMatchmaking(mode, _OnMatchmakingResult);
                    break;
            }
        }

        /// 0: an opponent was found (its id, name, rank and the arena); 1: cancelled.
        void _OnMatchmakingResult(int code, GSData data)
        {
            M.Log(TAG, "Matchmaking result " + code);
            // Hidden on every code, even though after a Cancel click the popup is already closed.
            MatchmakingPopup.Hide(MenuAnimator.EAnimation.NoOverride);
            if (code != 0)
                return;

            // GetInt returns a nullable, so a missing oppRank becomes 0.
            m_MenuArgs.OpponentInfo = new OpponentInfo { Id = data.GetString("oppId"), DisplayName = data.GetString("oppName"), Rank = data.GetInt("oppRank") ?? 0 };
            m_MenuArgs.SelectedArenaId = data.GetString("arena");
            HeadToHeadMenu.Show(m_MenuArgs);
        }
    }
}
