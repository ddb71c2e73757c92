/*
 * An IFeedback step that fades a CanvasGroup's alpha from one value to another over a set time,
 * using a LeanTween value going from 0 to 1. IsFinished turns true only once the tween completes.
 * OnEnd cancels a running tween, leaving alpha wherever it had reached.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Battleship
{
    public class FeedbackFadeCanvasGroup : Battleship.Feedback.IFeedback
    {
        public delegate void Callback();
        public event Callback OnSwitchText;

        private CanvasGroup m_Group;
        private LTDescr m_Tween;
        private float m_Time;
        private float m_From;
        private float m_To;
        private bool m_Finished;

        public FeedbackFadeCanvasGroup(CanvasGroup group, float from, float to, float time)
        {
            m_Group = group;
            m_Time = time;
            m_From = from;
            m_To = to;
        }

        public void OnStart()
        {
            m_Finished = false;
            m_Tween = LeanTween.value(0, 1, m_Time)
                .setOnUpdate(_AnimUpdate)
                .setOnComplete(_AnimComplete);
        }

        private void _AnimUpdate(float t)
        {
            // Linear blend of the two values. For example, fading from 1 to 0 gives alpha 0.75 at
            // t = 0.25.
            m_Group.alpha = m_From + (m_To - m_From) * t;
        }

        private void _AnimComplete()
        {
            m_Tween = null;
            m_Finished = true;
        }

        public void OnEnd()
        {
            if(m_Tween != null)
                LeanTween.cancel(m_Tween.id);
            
            m_Tween = null;
        }

        public void OnUpdate()
        {

        }

        public bool IsFinished()
        {
            return m_Finished;
        }
    }
}
