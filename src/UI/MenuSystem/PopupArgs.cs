/*
 * Header and body text for a popup, passed to a menu's Open.
 */
using UnityEngine;

namespace Battleship.UI.MenuSystem
{
    public class PopupArgs : Args
    {
        public PopupArgs(string h, string b)
        {
            header = h;
            body = b;
        }

        public string header;
        public string body;
    }
}
