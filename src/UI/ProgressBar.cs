using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI
{
	/// <summary>
	/// A bar filled by Value out of MaxValue through its slider.
	/// </summary>
	public class ProgressBar : MonoBehaviour
	{
		[SerializeField] private Slider m_Slider;

		private float m_Value;
		private float m_MaxValue = 1f;

		public float Value
		{
			get { return m_Value; }
			set {
				m_Value = value;
				UpdateFill();
			}
		}

		public float MaxValue
		{
			get { return m_MaxValue; }
			set {
				m_MaxValue = value;
				UpdateFill();
			}
		}

		protected virtual void UpdateFill()
		{
			// A bar with nothing to fill (MaxValue 0, e.g. past the last rank) shows full.
			m_Slider.value = m_MaxValue > 0f ? Mathf.Clamp01(m_Value / m_MaxValue) : 1f;
		}
	}
}
