/*
 * Opens and closes the shop through the base Menu calls; Show ignores its args and Setup does
 * nothing.
 */
using Battleship.GameSparks;
using Battleship.UI.MenuSystem;
using UnityEngine;

namespace Battleship.UI.MenuSystem
{
    public class ShopMenu : Menu<ShopMenu>
    {
        

        public static void Show(MenuArgs args = null)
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
