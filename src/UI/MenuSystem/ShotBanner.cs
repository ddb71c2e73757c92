using UnityEngine;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// Banner shown for a shot's result (prefab type).
    /// </summary>
    public class ShotBanner : MonoBehaviour
    {
    }
}
