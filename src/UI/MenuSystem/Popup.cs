using TMPro;
using UnityEngine;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// A menu that shows the header and body of its PopupArgs; each popup type has its own prefab.
    /// </summary>
    public abstract class Popup<T> : Menu<T> where T : Popup<T>
    {
        [SerializeField]
        protected TextMeshProUGUI m_Header;
        [SerializeField]
        protected TextMeshProUGUI m_Body;

        public static T Show(PopupArgs args, MenuAnimator.EAnimation anim = MenuAnimator.EAnimation.NoOverride)
        {
            Open(args, anim);
            return Instance;
        }

        /// Does nothing when the popup has already left the menu stack.
        public static void Hide(MenuAnimator.EAnimation anim)
        {
            if (Instance != null && MenuManager.Instance.GetMenu<T>() != null)
                Close(anim);
        }

        protected override void Setup()
        {
            var args = (PopupArgs)m_BaseArgs;
            m_Header.text = args.header;
            m_Body.text = args.body;
        }
    }
}
