using Battleship.Rate;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// Asks whether the player enjoys the app: yes leads to the rate popup, no to the feedback one.
    /// </summary>
    public class EnjoyingAppPopup : Popup<EnjoyingAppPopup>
    {
        public void OnYesClicked()
        {
            _Answer();
            RateAppPopup.Show(new PopupArgs(Utils.GetTranslation("PopUp/Title/RateApp"), Utils.GetTranslation("PopUp/Text/RateApp")));
        }

        public void OnNoClicked()
        {
            _Answer();
            FeedbackPopup.Show(new PopupArgs(Utils.GetTranslation("PopUp/Title/Feedback"), Utils.GetTranslation("PopUp/Text/Feedback")));
        }

        void _Answer()
        {
            RateController.Instance.SetAnswered();
            Close();
        }
    }
}
