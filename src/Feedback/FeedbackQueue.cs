using System.Collections.Generic;

namespace Battleship.Feedback
{
    /// <summary>
    /// Plays its steps one after another, driven like a single step; finished after the last one
    /// (at once when empty).
    /// </summary>
    public class FeedbackQueue : IFeedback
    {
        private List<IFeedback> m_Steps = new List<IFeedback>();
        private int m_Index;

        public void Add(IFeedback step)
        {
            m_Steps.Add(step);
        }

        public void OnStart()
        {
            m_Index = -1;
            _Next();
        }

        public void OnUpdate()
        {
            if (IsFinished())
                return;

            IFeedback step = m_Steps[m_Index];
            if (step.IsFinished())
            {
                step.OnEnd();
                _Next();
            }
            else
            {
                step.OnUpdate();
            }
        }

        /// <summary>
        /// Ends the running step early; the steps after it are not played.
        /// </summary>
        public void OnEnd()
        {
            if (!IsFinished())
                m_Steps[m_Index].OnEnd();
        }

        public bool IsFinished()
        {
            return m_Index >= m_Steps.Count;
        }

        private void _Next()
        {
            m_Index++;
            if (m_Index < m_Steps.Count)
                m_Steps[m_Index].OnStart();
        }
    }
}
