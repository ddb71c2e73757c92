using System;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// A message with an OK button that answers a callback.
    /// </summary>
    public class InfoPopup : Popup<InfoPopup>
    {
        private Action m_OnOk;

        public static InfoPopup ShowPopup(string header, string body, Action onOk)
        {
            var popup = Show(new PopupArgs(header, body));
            popup.m_OnOk = onOk;
            return popup;
        }

        public void OnOkClicked()
        {
            // The callback may close the popup itself; Hide then does nothing.
            var onOk = m_OnOk;
            m_OnOk = null;
            onOk?.Invoke();
            Hide(MenuAnimator.EAnimation.NoOverride);
        }

        public override void OnBackPressed()
        {
            OnOkClicked();
        }
    }
}
