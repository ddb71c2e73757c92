/*
 * An IFeedback step that pulses an image: it scales up to the given factor over the given time,
 * then back to 1 over the same time. With 0.35 seconds and a scale of 1.5, the pulse lasts 0.7
 * seconds. IsFinished turns true only after the second half completes. OnEnd can stop it partway,
 * leaving the image at whatever scale it had reached.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Battleship
{
    public class FeedbackPulseImage : Battleship.Feedback.IFeedback
    {
        public delegate void Callback();
        public event Callback OnSwitchText;

        private Image m_Image;
        private LTDescr m_Tween;
        private float m_Time;
        private float m_Scale;
        private bool m_Finished;

        public FeedbackPulseImage(Image image, float time, float scale)
        {
            m_Image = image;
            m_Time = time;
            m_Scale = scale;
        }

        public void OnStart()
        {
            m_Finished = false;
            m_Tween = LeanTween.scale(m_Image.rectTransform, Vector2.one * m_Scale, m_Time)
                .setOnComplete(_ScaleUpComplete);
        }

        private void _ScaleUpComplete()
        {
            // The tween is swapped for the second half, so OnEnd cancels whichever half is running.
            m_Tween = LeanTween.scale(m_Image.rectTransform, Vector2.one, m_Time)
                .setOnComplete(_ScaleDownComplete);
        }

        private void _ScaleDownComplete()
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
