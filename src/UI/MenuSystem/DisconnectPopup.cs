/*
 * Popup whose label shows the time elapsed since StartTimer. Update adds each frame's delta while
 * the timer runs, and StopTimer freezes the count without clearing it.
 */
using TMPro;
using UnityEngine;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// Shown while the connection is lost; counts the seconds since StartTimer (m:ss).
    /// </summary>
    public class DisconnectPopup : Popup<DisconnectPopup>
    {
        [SerializeField]
        private TextMeshProUGUI m_TimerLabel;

        private float m_Seconds;
        private bool m_Running;

        public void StartTimer()
        {
            m_Seconds = 0f;
            m_Running = true;
            // Refreshed at once so the label shows 0:00 rather than the last count until the next
            // frame.
            _UpdateLabel();
        }

        public void StopTimer()
        {
            m_Running = false;
        }

        public bool IsShowing()
        {
            return MenuManager.Instance.GetMenu<DisconnectPopup>() == this;
        }

        void Update()
        {
            if (!m_Running)
                return;
            m_Seconds += Time.deltaTime;
            _UpdateLabel();
        }

        void _UpdateLabel()
        {
            int s = (int)m_Seconds;
            // Whole seconds are split into minutes and two-digit seconds, so 75.4 s shows as 1:15.
            m_TimerLabel.text = string.Format("{0}:{1:00}", s / 60, s % 60);
        }
    }
}
