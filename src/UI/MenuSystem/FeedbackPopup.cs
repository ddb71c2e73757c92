/*
 * Send opens the device's mail handler through a mailto link to the address set in the inspector,
 * then closes the popup, while Close only closes it.
 */
using UnityEngine;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// Offers to send feedback by mail.
    /// </summary>
    public class FeedbackPopup : Popup<FeedbackPopup>
    {
        [SerializeField]
        private string m_FeedbackEmail;

        public void OnSendClicked()
        {
            Application.OpenURL("mailto:" + m_FeedbackEmail);
            Close();
        }

        public void OnCloseClicked()
        {
            Close();
        }
    }
}
