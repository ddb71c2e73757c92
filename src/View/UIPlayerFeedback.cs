using UnityEngine;

namespace Battleship.View
{
    /// <summary>
    /// Marks where the local player's feedback is shown; PlayerLogic keeps it through
    /// SetUIPlayerFeedback.
    /// </summary>
    public class UIPlayerFeedback : MonoBehaviour
    {
    }
}
