// Stand-in for the maker's framework: a shared coroutine runner, events by name, and enum helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MGS.Utils
{
    /// <summary>Runs coroutines for objects that are not behaviours, or that may go away first.</summary>
    public class CoroutineExecutor : Singleton<CoroutineExecutor>
    {
        /// <summary>Calls action after the given seconds of game time.</summary>
        public Coroutine DelayedExecute(Action action, float seconds) { return StartCoroutine(_Delayed(action, seconds)); }

        /// <summary>Stops every coroutine this executor runs (delayed calls included).</summary>
        public void GlobalStopAllCoroutines() { StopAllCoroutines(); }

        private IEnumerator _Delayed(Action action, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            if(action != null) action();
        }
    }
}

namespace MGS
{
    /// <summary>Named events: listeners get the object that the sender passes.</summary>
    public class EventManager : Singleton<EventManager>
    {
        private readonly Dictionary<string, List<Action<object>>> m_Listeners = new Dictionary<string, List<Action<object>>>();

        public void RegisterListener(string eventName, Action<object> listener)
        {
            List<Action<object>> list;
            if(!m_Listeners.TryGetValue(eventName, out list)) m_Listeners[eventName] = list = new List<Action<object>>();
            list.Add(listener);
        }

        public void UnregisterListener(string eventName, Action<object> listener)
        {
            List<Action<object>> list;
            if(m_Listeners.TryGetValue(eventName, out list)) list.Remove(listener);
        }

        public void SendEvent(string eventName, object data)
        {
            List<Action<object>> list;
            if(m_Listeners.TryGetValue(eventName, out list))
                foreach(Action<object> listener in list.ToArray()) listener(data);
        }
    }
}

namespace MGS.Extend
{
    public static class EnumExtensions
    {
        public static int ToInt(this Enum value) { return Convert.ToInt32(value); }
    }
}
