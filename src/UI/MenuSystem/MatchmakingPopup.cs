using Battleship.GameSparks;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// Shown while matchmaking looks for an opponent; Cancel stops the search.
    /// </summary>
    public class MatchmakingPopup : Popup<MatchmakingPopup>
    {
        public void OnCancelClicked()
        {
            GameSparksService.Instance.gsChallengesHandler.CancelMatchmaking();
            Close();
        }

        public override void OnBackPressed()
        {
            OnCancelClicked();
        }
    }
}
