using UnityEngine;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// Offers to rate the app on its store page.
    /// </summary>
    public class RateAppPopup : Popup<RateAppPopup>
    {
        [SerializeField]
        private string m_StoreUrl;

        public void OnRateClicked()
        {
            Application.OpenURL(m_StoreUrl);
            Close();
        }

        public void OnCloseClicked()
        {
            Close();
        }
    }
}
