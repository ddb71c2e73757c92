using System;
using System.Collections.Generic;
using UnityEngine;

namespace Battleship.UI.MenuSystem
{
    /// <summary>
    /// Plays menu transitions one after another on the menus' CanvasGroups; MenuManager steps it
    /// every frame. A queued transition starts on the next Update.
    /// </summary>
    public class MenuAnimator
    {
        public enum EAnimation { None, Fade, NoOverride }

        public enum ETransition { Show, Hide }

        public struct TransitionParams
        {
            public Menu origin;
            public Menu target;
            public ETransition transition;
            public EAnimation animation;
            public float duration;
            public AnimationCurve easing;

            public TransitionParams(Menu origin, Menu target, ETransition transition, EAnimation animation, float duration, AnimationCurve easing)
            {
                this.origin = origin;
                this.target = target;
                this.transition = transition;
                this.animation = animation;
                this.duration = duration;
                this.easing = easing;
            }
        }

        private class Transition
        {
            public TransitionParams parameters;
            public Action onStart;
            public Action onComplete;
            public float time;
        }

        private List<Transition> m_Queue = new List<Transition>();
        private Transition m_Current;

        public bool IsPlaying { get { return m_Current != null; } }

        /// Queued: plays after every waiting transition; otherwise next, once the current one ends.
        public void NewTransition(TransitionParams p, Action onStart, Action onComplete, bool queued)
        {
            // A fading-in menu stays hidden while the transitions before it play.
            if (p.transition == ETransition.Show && p.animation == EAnimation.Fade)
                _SetAlpha(p.target, 0f);

            var t = new Transition { parameters = p, onStart = onStart, onComplete = onComplete };
            if (queued)
                m_Queue.Add(t);
            else
                m_Queue.Insert(0, t);
        }

        public void Update(float dt)
        {
            while (m_Current != null || m_Queue.Count > 0)
            {
                if (m_Current == null)
                {
                    m_Current = m_Queue[0];
                    m_Queue.RemoveAt(0);
                    _SetInput(false);
                    m_Current.onStart?.Invoke();
                }

                var p = m_Current.parameters;
                // Anything but Fade snaps to its end state.
                float duration = p.animation == EAnimation.Fade ? p.duration : 0f;
                m_Current.time += dt;
                if (m_Current.time < duration)
                {
                    float t = m_Current.time / duration;
                    _Apply(p, p.easing != null ? p.easing.Evaluate(t) : t);
                    return;
                }

                // Time left over goes to the next transition.
                dt = m_Current.time - duration;
                _Apply(p, 1f);
                _SetInput(true);
                var done = m_Current;
                m_Current = null;
                done.onComplete?.Invoke();
            }
        }

        void _Apply(TransitionParams p, float t)
        {
            if (p.transition == ETransition.Show)
                _SetAlpha(p.target, t);
            else
                _SetAlpha(p.origin, 1f - t);
        }

        /// The shown menu takes no input while it fades in, if it asks for the click shield.
        void _SetInput(bool v)
        {
            var target = m_Current.parameters.target;
            if (m_Current.parameters.transition == ETransition.Show && target != null && target.clickShieldDuringTransition)
                target.ToggleInput(v);
        }

        static void _SetAlpha(Menu menu, float alpha)
        {
            // A menu may be destroyed before its queued transition plays.
            if (menu != null)
                menu.canvasGroup.alpha = alpha;
        }
    }
}
