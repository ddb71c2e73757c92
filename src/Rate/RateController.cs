using UnityEngine;
using MGS;
using Battleship.Data;
using Battleship.UI.MenuSystem;

namespace Battleship.Rate
{
    /// <summary>
    /// Asks for a rating once the player has played a few games, until the prompt is answered.
    /// </summary>
    public class RateController : Singleton<RateController>
    {
        private const int kGamesBeforePrompt = 3;

        public bool ShouldTriggerPopup()
        {
            return PlayerPrefs.GetInt("rate_answered") == 0
                && AppController.Instance.User.GetStatTotal(UserStats.EUserStat.GamesPlayed) >= kGamesBeforePrompt;
        }

        public void ShowEnjoyingAppPopup()
        {
            EnjoyingAppPopup.Show(new PopupArgs(Utils.GetTranslation("PopUp/Title/EnjoyingApp"), Utils.GetTranslation("PopUp/Text/EnjoyingApp")));
        }

        public void SetAnswered()
        {
            PlayerPrefs.SetInt("rate_answered", 1);
        }
    }
}
