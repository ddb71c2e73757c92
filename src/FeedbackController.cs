using Battleship.Feedback;
using MGS;
using MGS.Debugging;

namespace Battleship
{
    /// <summary>
    /// Plays one match feedback at a time; the playing flag is up until it finishes.
    /// </summary>
    public class FeedbackController : Singleton<FeedbackController>
    {
        private const string TAG = "FeedbackController";

        private IFeedback m_Current;

        public bool IsPlaying { get { return m_Current != null; } }

        public void Play(IFeedback feedback)
        {
            m_Current = feedback;
            m_Current.OnStart();
        }

        private void Update()
        {
            if(m_Current == null)
            {
                return;
            }

            if(m_Current.IsFinished())
            {
                m_Current.OnEnd();
                m_Current = null;
            }
            else
            {
                m_Current.OnUpdate();
            }
        }

        /// <summary>
        /// Leaving a match drops whatever feedback was still playing, so the flag cannot stay up.
        /// </summary>
        public void ForceResetFlag()
        {
            M.Log(TAG, "ForceResetFlag");
            m_Current = null;
        }
    }
}
