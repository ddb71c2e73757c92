using System;
using UnityEngine;

namespace Battleship.UI
{
	/// <summary>
	/// Badge of the rank-up animation; the clip's animation events ("badge", "label", "star")
	/// call AnimationEvent, which passes them on to the listeners.
	/// </summary>
	public class PlayerBadgeAnimated : MonoBehaviour
	{
		public event Action<string> OnAnimationEventTriggered;

		public void AnimationEvent(string name)
		{
			if (OnAnimationEventTriggered != null) {
				OnAnimationEventTriggered(name);
			}
		}
	}
}
