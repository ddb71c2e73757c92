using UnityEngine;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// Layer over the menus that full-screen animations are instantiated under.
    /// </summary>
    public class AnimationsOverlay : MonoBehaviour
    {
    }
}
