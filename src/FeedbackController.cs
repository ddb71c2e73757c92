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
        private bool m_IsPlaying;

        public bool IsPlaying { get { return m_IsPlaying; } }

        public void Play(IFeedback feedback)
        {
            m_Current = feedback;
            m_IsPlaying = true;
            m_Current.OnStart();
        }

        private void Update()
        {
            if(!m_IsPlaying)
            {
                return;
            }

            if(m_Current.IsFinished())
            {
                m_Current.OnEnd();
                m_Current = null;
                m_IsPlaying = false;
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
            m_IsPlaying = false;
        }
    }
}
