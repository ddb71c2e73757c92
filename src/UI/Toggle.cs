using UnityEngine;
using UnityEngine.Events;

namespace Battleship.UI
{
	/// <summary>
	/// On/off switch; OnValueChanged is raised only when the value really changes.
	/// </summary>
	public class Toggle : MonoBehaviour
	{
		[SerializeField] private bool m_IsOn = true;
		[SerializeField] private GameObject m_OnGraphic;

		public UnityEvent<bool> OnValueChanged = new UnityEvent<bool>();

		public bool IsOn
		{
			get { return m_IsOn; }
			set {
				bool changed = m_IsOn != value;
				m_IsOn = value;
				m_OnGraphic.SetActive(value);
				if (changed) {
					OnValueChanged.Invoke(value);
				}
			}
		}

		/// <summary>
		/// The button's click handler: flips the value.
		/// </summary>
		public void OnClick()
		{
			IsOn = !m_IsOn;
		}
	}
}
