using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI
{
	/// <summary>
	/// The local player's match controls; the state icon pulses when the player shoots.
	/// </summary>
	public class UIPlayerInterface : MonoBehaviour
	{
		public Image stateIcon;
	}
}
