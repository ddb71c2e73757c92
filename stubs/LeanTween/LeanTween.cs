// Stand-in for the LeanTween library, written for this project: tweens advanced by the engine stand-in's frames.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LTDescr
{
    public int id { get; internal set; }
    internal float m_From, m_To, m_Time, m_Delay, m_Passed;
    internal bool m_Dead, m_Begun;
    internal UnityEngine.Object m_Target;
    internal RectTransform m_Scaled;
    internal Vector3 m_Scale0, m_Scale1;
    internal Action<float> m_OnUpdate;
    internal Action m_OnComplete;
    internal Func<float, float> m_Ease = t => t;

    public LTDescr setOnUpdate(Action<float> onUpdate) { m_OnUpdate = onUpdate; return this; }
    public LTDescr setOnComplete(Action onComplete) { m_OnComplete = onComplete; return this; }
    public LTDescr setDelay(float delay) { m_Delay = delay; return this; }
    public LTDescr setEaseInCubic() { m_Ease = t => t * t * t; return this; }
    public LTDescr setEaseOutCubic() { m_Ease = t => { t -= 1f; return t * t * t + 1f; }; return this; }

    internal void Tick(float dt)
    {
        // A tween whose object was destroyed ends silently.
        if (m_Target is not null && !m_Target) { m_Dead = true; return; }
        if (m_Delay > 0f)
        {
            m_Delay -= dt;
            if (m_Delay > 0f) return;
            dt = -m_Delay;
        }
        if (!m_Begun && m_Scaled is not null) m_Scale0 = m_Scaled.localScale;
        m_Begun = true;
        m_Passed += dt;
        float r = m_Time <= 0f ? 1f : Math.Min(1f, m_Passed / m_Time), e = m_Ease(r);
        try
        {
            if (m_Scaled is not null) m_Scaled.localScale = Vector3.LerpUnclamped(m_Scale0, m_Scale1, e);
            m_OnUpdate?.Invoke(m_From + (m_To - m_From) * e);
            if (r >= 1f) { m_Dead = true; m_OnComplete?.Invoke(); }
        }
        catch (Exception x) { m_Dead = true; EngineHost.Exceptions.Add(x); Debug.LogException(x); }
    }
}

public class LeanTween
{
    static readonly List<LTDescr> s_Tweens = new List<LTDescr>();
    static int s_Ids;

    // Tweens start on the next EngineHost.Step and advance by its dt.
    public static LTDescr value(float from, float to, float time)
    {
        var d = new LTDescr { id = ++s_Ids, m_From = from, m_To = to, m_Time = time };
        s_Tweens.Add(d);
        return d;
    }
    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        var d = value(from, to, time);
        d.m_Target = gameObject;
        return d;
    }
    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time)
    {
        var d = value(0f, 1f, time);
        d.m_Target = d.m_Scaled = rectTrans;
        d.m_Scale1 = to;
        return d;
    }
    /// <summary>
    /// Ids here are a plain running count; LeanTween's own ids also pack a reuse counter into the
    /// upper bits.
    /// </summary>
    public static void cancel(int uniqueId) { foreach (var d in s_Tweens) if (d.id == uniqueId) d.m_Dead = true; }
    public static void cancelAll() { foreach (var d in s_Tweens) d.m_Dead = true; s_Tweens.Clear(); }

    internal static void Tick(float dt)
    {
        foreach (var d in s_Tweens.ToArray()) if (!d.m_Dead) d.Tick(dt);
        s_Tweens.RemoveAll(d => d.m_Dead);
    }
}
