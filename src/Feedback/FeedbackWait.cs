using UnityEngine;

namespace Battleship.Feedback
{
    /// <summary>
    /// A pause: finished once its seconds of frame time have passed since OnStart.
    /// </summary>
    public class FeedbackWait : IFeedback
    {
        private float m_Seconds;
        private float m_Elapsed;

        public FeedbackWait(float seconds)
        {
            m_Seconds = seconds;
        }

        public void OnStart()
        {
            m_Elapsed = 0f;
        }

        public void OnUpdate()
        {
            m_Elapsed += Time.deltaTime;
        }

        public void OnEnd()
        {
            m_Elapsed = m_Seconds;
        }

        public bool IsFinished()
        {
            return m_Elapsed >= m_Seconds;
        }
    }
}
