using UnityEngine;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// Banner shown when a turn starts (prefab type).
    /// </summary>
    public class StartTurnBanner : MonoBehaviour
    {
    }
}
