using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI
{
	/// <summary>
	/// Spinner shown while data loads: its dots light up one after another, round and round.
	/// </summary>
	public class LoadingIcon : MonoBehaviour
	{
		[SerializeField] private Image[] m_Dots;
		[SerializeField] private float m_StepTime = 0.1f;

		private float m_Time;

		private void Update()
		{
			m_Time += Time.deltaTime;
			int lit = (int)(m_Time / m_StepTime) % m_Dots.Length;
			for (int i = 0; i < m_Dots.Length; i++) {
				m_Dots[i].color = new Color(1f, 1f, 1f, i == lit ? 1f : 0.3f);
			}
		}
	}
}
