// Stand-in for the Unity engine, written for this project: objects, game objects, components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Object
{
    static int s_Ids;
    internal int m_Id = ++s_Ids;
    internal string m_Name = "";
    internal bool m_Destroyed, m_Dying;

    public string name
    {
        get { return this is Component c && c.m_GO is not null ? c.m_GO.m_Name : m_Name; }
        set { if (this is Component c && c.m_GO is not null) c.m_GO.m_Name = value; else m_Name = value; }
    }

    public int GetInstanceID() => m_Id;
    static bool Dead(Object o) => o is null || o.m_Destroyed;
    // The engine's null rule: a destroyed object equals null.
    public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !Dead(o);
    public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Destroyed;
    public override int GetHashCode() => m_Id;
    /// <summary>
    /// Uses the short type name, so a transform named Player prints as "Player (Transform)". Unity
    /// prints the full type name, as in "Player (UnityEngine.Transform)".
    /// </summary>
    public override string ToString() => name + " (" + GetType().Name + ")";
    internal Object CloneShallow() { var o = (Object)MemberwiseClone(); o.m_Id = ++s_Ids; return o; }

    public static T Instantiate<T>(T original) where T : Object => (T)Life.Clone(original, null);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Life.Clone(original, parent);
    public static Object Instantiate(Object original) => Life.Clone(original, null);
    public static Object Instantiate(Object original, Transform parent) => Life.Clone(original, parent);
    // Deferred to the end of the frame inside EngineHost.Step, immediate outside it.
    public static void Destroy(Object obj) => Life.Destroy(obj);

    public static void DontDestroyOnLoad(Object target)
    {
        var g = target as GameObject ?? (target as Component)?.m_GO;
        if (g is not null) g.transform.root.m_GO.m_Keep = true;
    }

    public static T FindObjectOfType<T>(bool includeInactive = false) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
    public static Object FindObjectOfType(Type type, bool includeInactive = false) => Life.FindAll(type, includeInactive).FirstOrDefault();
    public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object => Life.FindAll(typeof(T), includeInactive).Cast<T>().ToArray();
}

public sealed class GameObject : Object
{
    internal readonly List<Component> m_Comps = new List<Component>();
    internal Transform m_Transform;
    internal bool m_Active = true, m_Asset, m_Keep;

    public GameObject() : this("New Game Object") { }
    public GameObject(string name, params Type[] components)
    {
        m_Name = name;
        m_Transform = (Transform)Attach(new Transform());
        Life.Objects.Add(this);
        foreach (var t in components) AddComponent(t);
    }

    public Transform transform => m_Transform;
    public GameObject gameObject => this;
    public bool activeSelf => m_Active;
    public bool activeInHierarchy => m_Active && (m_Transform.m_Parent is null || m_Transform.m_Parent.m_GO.activeInHierarchy);

    public void SetActive(bool value)
    {
        if (m_Active == value) return;
        m_Active = value;
        Life.Sync(this, true);
    }

    public T GetComponent<T>() { foreach (var c in m_Comps) if (c is T t) return t; return default; }
    public Component GetComponent(Type type) => m_Comps.FirstOrDefault(type.IsInstanceOfType);
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var l = new List<T>(); Gather(l, includeInactive); return l.ToArray(); }
    void Gather<T>(List<T> l, bool inactive)
    {
        if (!inactive && !activeInHierarchy) return;
        foreach (var c in m_Comps) if (c is T t) l.Add(t);
        foreach (var ch in m_Transform.m_Children) ch.m_GO.Gather(l, inactive);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type componentType)
    {
        if (typeof(Transform).IsAssignableFrom(componentType))
        {
            // As in the engine, a RectTransform replaces the plain Transform.
            if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform)) SwapTransform();
            return m_Transform;
        }
        foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            foreach (var q in r.m_Types) if (q != null && GetComponent(q) is null) AddComponent(q);
        var c = Attach((Component)Activator.CreateInstance(componentType, true));
        Life.Sync(this, false);
        return c;
    }

    internal Component Attach(Component c)
    {
        c.m_GO = this;
        m_Comps.Add(c);
        if (c is Behaviour b) Life.Behaviours.Add(b);
        return c;
    }

    void SwapTransform()
    {
        var o = m_Transform;
        var n = new RectTransform { m_GO = this, m_Parent = o.m_Parent, localPosition = o.localPosition, localScale = o.localScale };
        n.m_Children.AddRange(o.m_Children);
        foreach (var c in n.m_Children) c.m_Parent = n;
        if (o.m_Parent is not null) o.m_Parent.m_Children[o.m_Parent.m_Children.IndexOf(o)] = n;
        m_Comps[m_Comps.IndexOf(o)] = n;
        m_Transform = n;
        o.m_Destroyed = true;
    }
}

public class Component : Object
{
    internal GameObject m_GO;
    public GameObject gameObject => m_GO;
    public Transform transform => m_GO?.m_Transform;
    public T GetComponent<T>() => m_GO.GetComponent<T>();
    public Component GetComponent(Type type) => m_GO.GetComponent(type);
    public T GetComponentInChildren<T>(bool includeInactive = false) => m_GO.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GO.GetComponentsInChildren<T>(includeInactive);
}

public class Behaviour : Component
{
    internal bool m_Enabled = true, m_Awoken, m_On, m_Started;
    public bool enabled
    {
        get { return m_Enabled; }
        set { if (m_Enabled == value) return; m_Enabled = value; if (m_GO is not null) Life.Sync(m_GO, false); }
    }
}

public class MonoBehaviour : Behaviour
{
    // Runs to the first yield at once; the rest advances in EngineHost.Step.
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (routine == null) throw new NullReferenceException("routine is null");
        if (m_GO is null || !m_GO.activeInHierarchy || m_Dying || m_Destroyed)
        {
            Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
            return null;
        }
        var c = new Coroutine(this, routine);
        Life.Routines.Add(c);
        c.Tick(true);
        return c;
    }
    public void StopCoroutine(Coroutine routine) { if (routine != null && ReferenceEquals(routine.m_Owner, this)) routine.m_Done = true; }
    public void StopCoroutine(IEnumerator routine) { foreach (var c in Life.Routines) if (ReferenceEquals(c.m_Owner, this) && c.m_Root == routine) c.m_Done = true; }
    public void StopAllCoroutines() { foreach (var c in Life.Routines) if (ReferenceEquals(c.m_Owner, this)) c.m_Done = true; }
}

public class Transform : Component, IEnumerable
{
    internal Transform m_Parent;
    internal readonly List<Transform> m_Children = new List<Transform>();

    public Vector3 localPosition { get; set; }
    public Vector3 localScale { get; set; } = Vector3.one;
    // No rotation or scale in the stand-in: world position is the sum of local positions.
    public Vector3 position
    {
        get { return m_Parent is null ? localPosition : m_Parent.position + localPosition; }
        set { localPosition = m_Parent is null ? value : value - m_Parent.position; }
    }
    public Transform parent { get { return m_Parent; } set { SetParent(value); } }
    public Transform root => m_Parent is null ? this : m_Parent.root;
    public int childCount => m_Children.Count;
    public Transform GetChild(int index) => m_Children[index];

    public Transform Find(string n)
    {
        Transform t = this;
        foreach (var part in n.Split('/'))
            if ((t = t.m_Children.Find(c => c.m_GO.m_Name == part)) is null) return null;
        return t;
    }

    public void SetParent(Transform p) => SetParent(p, true);
    public void SetParent(Transform p, bool worldPositionStays)
    {
        var w = position;
        SetParentRaw(p);
        if (worldPositionStays) position = w;
        Life.Sync(m_GO, true);
    }
    internal void SetParentRaw(Transform p)
    {
        m_Parent?.m_Children.Remove(this);
        m_Parent = p;
        p?.m_Children.Add(this);
        if (p is not null && p.m_GO.m_Asset) Life.MarkAsset(m_GO);
    }

    public int GetSiblingIndex() => m_Parent is null ? 0 : m_Parent.m_Children.IndexOf(this);
    public void SetSiblingIndex(int index)
    {
        var l = m_Parent?.m_Children;
        if (l == null) return;
        l.Remove(this);
        l.Insert(Math.Clamp(index, 0, l.Count), this);
    }
    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
    public void SetAsFirstSibling() => SetSiblingIndex(0);
    public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();
}

public sealed class RectTransform : Transform
{
    public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
    // Size from the anchors and the parent's size; a root fills the screen.
    public Rect rect { get { var s = Size(); return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y); } }
    Vector2 Size()
    {
        var p = m_Parent as RectTransform;
        var ps = p is null ? new Vector2(Screen.width, Screen.height) : p.Size();
        return new Vector2(ps.x * (anchorMax.x - anchorMin.x) + sizeDelta.x, ps.y * (anchorMax.y - anchorMin.y) + sizeDelta.y);
    }
}

public class YieldInstruction { }
public sealed class WaitForSeconds : YieldInstruction
{
    internal float m_Seconds;
    public WaitForSeconds(float seconds) { m_Seconds = seconds; }
}

public sealed class Coroutine : YieldInstruction
{
    internal readonly MonoBehaviour m_Owner;
    internal readonly IEnumerator m_Root;
    readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
    internal bool m_Done;
    object m_Wait;
    float m_Until;
    int m_Frame;

    internal Coroutine(MonoBehaviour owner, IEnumerator root) { m_Owner = owner; m_Root = root; m_Stack.Push(root); }

    bool Ready()
    {
        if (Time.frameCount <= m_Frame) return false;
        switch (m_Wait)
        {
            case WaitForSeconds _: return Time.time >= m_Until - 1e-4f;
            case Coroutine c: return c.m_Done;
            case AsyncOperation op: return op.isDone;
            default: return true;
        }
    }

    internal void Tick(bool first = false)
    {
        if (m_Done || !first && !Ready()) return;
        if (!m_Owner) { m_Done = true; return; }
        while (true)
        {
            var top = m_Stack.Peek();
            bool more;
            try { more = top.MoveNext(); }
            catch (Exception e) { m_Done = true; Life.Report(e); return; }
            if (m_Done) return;
            if (!more)
            {
                m_Stack.Pop();
                if (m_Stack.Count == 0) { m_Done = true; return; }
                continue;
            }
            var cur = top.Current;
            if (cur is IEnumerator nested) { m_Stack.Push(nested); continue; }
            m_Wait = cur;
            m_Frame = Time.frameCount;
            if (cur is WaitForSeconds w) m_Until = Time.time + w.m_Seconds;
            return;
        }
    }
}

[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
[AttributeUsage(AttributeTargets.Field)]
public class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
    internal readonly Type[] m_Types;
    public RequireComponent(Type requiredComponent, Type requiredComponent2 = null, Type requiredComponent3 = null)
    { m_Types = new[] { requiredComponent, requiredComponent2, requiredComponent3 }; }
}

public class MissingReferenceException : SystemException
{
    public MissingReferenceException() { }
    public MissingReferenceException(string message) : base(message) { }
}
