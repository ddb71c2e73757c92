// Stand-in for the Unity engine, written for this project: UnityEvent listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);

[Serializable]
public abstract class UnityEventBase
{
    /// <summary>
    /// Only runtime listeners are held here; unlike Unity's UnityEvent, there are no persistent
    /// listeners set up in the Inspector.
    /// </summary>
    internal List<Delegate> m_Calls = new List<Delegate>();
    public void RemoveAllListeners() => m_Calls.Clear();
    protected void Add(Delegate d) { if (d != null) m_Calls.Add(d); }
    protected void Remove(Delegate d) => m_Calls.Remove(d);
    protected Delegate[] Calls => m_Calls.ToArray();

    // A clone's listeners that pointed at objects of the original tree point at their clones.
    internal UnityEventBase Clone(Dictionary<Object, Object> map)
    {
        var c = (UnityEventBase)MemberwiseClone();
        c.m_Calls = m_Calls.ConvertAll(d => d.Target is Object o && map.TryGetValue(o, out var n) ? Delegate.CreateDelegate(d.GetType(), n, d.Method) : d);
        return c;
    }
}

[Serializable]
public class UnityEvent : UnityEventBase
{
    public void AddListener(UnityAction call) => Add(call);
    public void RemoveListener(UnityAction call) => Remove(call);
    public void Invoke() { foreach (UnityAction a in Calls) a(); }
}

[Serializable]
public class UnityEvent<T0> : UnityEventBase
{
    public void AddListener(UnityAction<T0> call) => Add(call);
    public void RemoveListener(UnityAction<T0> call) => Remove(call);
    public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Calls) a(arg0); }
}
