using System;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// A yes/no question; yes closes it and then calls onYesCallback, no only closes it.
    /// </summary>
    public class Prompt : Popup<Prompt>
    {
        public Action onYesCallback;

        public void OnYesClicked()
        {
            Close();
            onYesCallback?.Invoke();
        }

        public void OnNoClicked()
        {
            Close();
        }
    }
}
