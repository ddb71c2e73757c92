using UnityEngine;

namespace Battleship.View
{
    /// <summary>
    /// Marks where the local player's feedback is shown; PlayerLogic keeps it through
    /// SetUIPlayerFeedback. No first-commit line asks it for more.
    /// </summary>
    public class UIPlayerFeedback : MonoBehaviour
    {
    }
}
