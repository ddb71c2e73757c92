/*
 * Opens and closes a profile screen through the base Menu helpers, with an empty Setup.
 */
using UnityEngine.UI;
using UnityEngine;

namespace Battleship.UI.MenuSystem
{
    public class ProfileMenu : Menu<ProfileMenu>
    {
        public static void Show()
        {
            Open();
        }
        protected override void Setup()
        {
        }

        public static void Hide()
        {
            Close();
        }
    }
}
