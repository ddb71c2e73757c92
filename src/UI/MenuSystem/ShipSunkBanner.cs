using UnityEngine;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// Banner shown when a ship sinks (prefab type).
    /// </summary>
    public class ShipSunkBanner : MonoBehaviour
    {
    }
}
