/*
 * Opens and closes a missions screen through the base Menu helpers; its Setup does no work.
 */
using Battleship.Data;
using UnityEngine;

namespace Battleship.UI.MenuSystem
{
    public class MissionsMenu : Menu<MissionsMenu>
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
