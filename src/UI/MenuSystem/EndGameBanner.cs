using UnityEngine;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// Banner shown when the match ends (prefab type).
    /// </summary>
    public class EndGameBanner : MonoBehaviour
    {
    }
}
