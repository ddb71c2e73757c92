// Stand-in for the Unity engine, written for this project: lifecycle calls, frames, cloning, destroying.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine;

internal static class Life
{
    internal static readonly List<GameObject> Objects = new List<GameObject>();
    internal static readonly List<Behaviour> Behaviours = new List<Behaviour>();
    internal static readonly List<Coroutine> Routines = new List<Coroutine>();
    internal static readonly List<Object> Pending = new List<Object>();
    internal static int Loading;
    internal static bool InFrame;
    const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    static readonly Dictionary<(Type, string, bool), MethodInfo> s_Methods = new Dictionary<(Type, string, bool), MethodInfo>();

    // The most derived instance method of that name, private ones included: parameterless, or taking one string.
    static MethodInfo Find(Type t, string name, bool text)
    {
        if (s_Methods.TryGetValue((t, name, text), out var m)) return m;
        // Only a parameterless method or one taking a single string is looked up, whereas Unity's
        // animation events may also pass a float, int, Object or AnimationEvent.
        var args = text ? new[] { typeof(string) } : Type.EmptyTypes;
        for (var x = t; x != null && m == null; x = x.BaseType) m = x.GetMethod(name, All, null, args, null);
        return s_Methods[(t, name, text)] = m;
    }

    internal static void Call(Behaviour b, string name, string arg = null)
    {
        var m = Find(b.GetType(), name, arg != null);
        if (m == null) return;
        // The return value is dropped, so a Start or other message written as an IEnumerator never
        // runs its body here, while Unity runs such a Start as a coroutine.
        try { m.Invoke(b, arg == null ? null : new object[] { arg }); }
        catch (TargetInvocationException e) { Report(e.InnerException ?? e); }
    }

    internal static void Report(Exception e) { EngineHost.Exceptions.Add(e); Debug.LogException(e); }

    static bool Live(GameObject g) => !g.m_Asset && !g.m_Dying && g.activeInHierarchy;

    // Brings Awake/OnEnable/OnDisable in line with the object's state; inside a Build scope, at its end.
    internal static void Sync(GameObject g, bool deep)
    {
        if (Loading > 0 || g.m_Destroyed || g.m_Dying) return;
        foreach (var c in g.m_Comps.ToArray())
        {
            if (!(c is Behaviour b) || b.m_Destroyed || b.m_Dying || !ReferenceEquals(b.m_GO, g)) continue;
            if (!b.m_Awoken && Live(g)) { b.m_Awoken = true; Call(b, "Awake"); }
            bool on = b.m_Awoken && b.m_Enabled && !b.m_Destroyed && Live(g);
            if (on && !b.m_On) { b.m_On = true; Call(b, "OnEnable"); }
            else if (!on && b.m_On) { b.m_On = false; Call(b, "OnDisable"); }
            if (!on && b is MonoBehaviour mb && !g.activeInHierarchy) mb.StopAllCoroutines();
        }
        if (deep) foreach (var t in g.m_Transform.m_Children.ToArray()) Sync(t.m_GO, true);
    }

    internal static void SyncAll() { foreach (var g in Objects.ToArray()) if (g.m_Transform.m_Parent is null) Sync(g, true); }

    internal static void MarkAsset(GameObject g)
    {
        g.m_Asset = true;
        foreach (var t in g.m_Transform.m_Children) MarkAsset(t.m_GO);
    }

    internal static IEnumerable<Object> FindAll(Type t, bool inactive)
    {
        foreach (var g in Objects.ToArray())
        {
            if (g.m_Asset || g.m_Dying || g.m_Destroyed || !inactive && !g.activeInHierarchy) continue;
            if (t.IsInstanceOfType(g)) yield return g;
            foreach (var c in g.m_Comps) if (t.IsInstanceOfType(c)) yield return c;
        }
    }

    internal static void Frame(float dt)
    {
        InFrame = true;
        try
        {
            Time.deltaTime = dt;
            Time.time += dt;
            Time.frameCount++;
            Input.s_Now.UnionWith(Input.s_Next);
            Input.s_Next.Clear();
            foreach (var b in Behaviours.ToArray()) if (b.m_On && !b.m_Started && !b.m_Destroyed) { b.m_Started = true; Call(b, "Start"); }
            // Update is the only per-frame message; unlike Unity, no FixedUpdate or LateUpdate is
            // ever called.
            foreach (var b in Behaviours.ToArray()) if (b.m_On && b.m_Started && !b.m_Destroyed) Call(b, "Update");
            foreach (var r in Routines.ToArray()) r.Tick();
            Routines.RemoveAll(r => r.m_Done);
            LeanTween.Tick(dt);
            SceneManagement.SceneManager.Tick();
            foreach (var b in Behaviours.ToArray()) if (b is Animator a && a.m_On) a.Tick(dt);
            for (int n = 0; Pending.Count > 0 && n < 100; n++)
            {
                var p = Pending.ToArray();
                Pending.Clear();
                foreach (var o in p) DestroyNow(o);
            }
            Behaviours.RemoveAll(b => b.m_Destroyed);
        }
        finally { Input.s_Now.Clear(); InFrame = false; }
    }

    internal static void Destroy(Object o)
    {
        if (o is null || o.m_Destroyed || o.m_Dying) return;
        // Outside Frame, such as from host code between steps, the object is destroyed at once,
        // whereas Unity always delays Destroy until after the current Update loop.
        if (!InFrame) DestroyNow(o);
        else if (!Pending.Contains(o)) Pending.Add(o);
    }

    internal static void DestroyNow(Object o)
    {
        if (o is null || o.m_Destroyed || o.m_Dying) return;
        if (o is GameObject g)
        {
            var gos = new List<GameObject>();
            Collect(g, gos);
            foreach (var x in gos) x.m_Dying = true;
            foreach (var x in gos) foreach (var c in x.m_Comps.ToArray()) if (c is Behaviour b) Off(b);
            foreach (var x in gos) foreach (var c in x.m_Comps.ToArray()) if (c is Behaviour b && b.m_Awoken) Call(b, "OnDestroy");
            g.m_Transform.SetParentRaw(null);
            foreach (var x in gos)
            {
                x.m_Destroyed = true;
                foreach (var c in x.m_Comps) c.m_Destroyed = true;
                Objects.Remove(x);
            }
        }
        else if (o is Transform) Debug.LogError("Destroying the Transform component is not allowed; destroy the GameObject.");
        else if (o is Component c)
        {
            c.m_Dying = true;
            if (c is Behaviour b) { Off(b); if (b.m_Awoken) Call(b, "OnDestroy"); }
            c.m_GO?.m_Comps.Remove(c);
            c.m_Destroyed = true;
        }
        else o.m_Destroyed = true;
    }

    static void Collect(GameObject g, List<GameObject> l) { l.Add(g); foreach (var t in g.m_Transform.m_Children) Collect(t.m_GO, l); }

    static void Off(Behaviour b)
    {
        if (b is MonoBehaviour m) m.StopAllCoroutines();
        if (b.m_On) { b.m_On = false; Call(b, "OnDisable"); }
    }

    // Instantiate: clones the tree, copies serialized fields (references inside the tree re-pointed), then Awake/OnEnable.
    internal static Object Clone(Object orig, Transform parent)
    {
        if (orig is null) throw new ArgumentException("The Object you want to instantiate is null.");
        var src = orig as GameObject ?? (orig as Component)?.m_GO;
        if (src is null)
        {
            var copy = orig.CloneShallow();
            copy.m_Name = orig.m_Name + "(Clone)";
            return copy;
        }
        var map = new Dictionary<Object, Object>();
        GameObject root;
        Loading++;
        try
        {
            root = CloneGO(src, map);
            root.m_Name = src.m_Name + "(Clone)";
            foreach (var kv in map.ToArray()) if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map, 0);
            if (parent is not null) root.m_Transform.SetParentRaw(parent);
        }
        finally { Loading--; }
        Sync(root, true);
        return map[orig];
    }

    static GameObject CloneGO(GameObject s, Dictionary<Object, Object> map)
    {
        var d = new GameObject(s.m_Name) { m_Active = s.m_Active };
        if (s.m_Transform is RectTransform) d.AddComponent(typeof(RectTransform));
        map[s] = d;
        map[s.m_Transform] = d.m_Transform;
        d.m_Transform.localPosition = s.m_Transform.localPosition;
        d.m_Transform.localScale = s.m_Transform.localScale;
        foreach (var c in s.m_Comps)
        {
            if (c is Transform) continue;
            var n = d.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            if (c is Behaviour b) ((Behaviour)n).m_Enabled = b.m_Enabled;
            map[c] = n;
        }
        foreach (var ch in s.m_Transform.m_Children) CloneGO(ch.m_GO, map).m_Transform.SetParentRaw(d.m_Transform);
        return d;
    }

    static bool Engine(Type t) => t.Namespace != null && (t.Namespace.StartsWith("UnityEngine") || t.Namespace == "TMPro");

    static void CopyFields(object s, object d, Dictionary<Object, Object> map, int depth)
    {
        for (var t = s.GetType(); t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
            && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
            foreach (var f in t.GetFields(All))
                if (Engine(t) && !f.IsStatic || Ser.Field(f)) f.SetValue(d, CopyValue(f.GetValue(s), map, depth));
    }

    static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
    {
        // A null field of a [Serializable] class stays null in the clone, whereas Unity's
        // serializer fills such a field with a new instance.
        if (v == null || v is string) return v;
        if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
        if (v is UnityEventBase e) return e.Clone(map);
        var t = v.GetType();
        if (t.IsPrimitive || t.IsEnum || depth > 8 || !Ser.Type(t) || t.IsValueType && Engine(t)) return v;
        if (v is Array a)
        {
            var n = Array.CreateInstance(t.GetElementType(), a.Length);
            for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
            return n;
        }
        if (v is IList l)
        {
            var n = (IList)Activator.CreateInstance(t);
            foreach (var x in l) n.Add(CopyValue(x, map, depth + 1));
            return n;
        }
        var c = t.IsValueType ? RuntimeHelpers.GetObjectValue(v)
            : t.GetConstructor(All & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true)
            : RuntimeHelpers.GetUninitializedObject(t);
        CopyFields(v, c, map, depth + 1);
        return c;
    }
}

#pragma warning disable SYSLIB0050 // [Serializable]/[NonSerialized] are the engine's rule
// The engine's serialization rule, shared by Instantiate and JsonUtility.
internal static class Ser
{
    internal static bool Field(FieldInfo f) => !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized
        && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Type(f.FieldType);

    internal static bool Type(Type t)
    {
        if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)) return true;
        if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Type(t.GetElementType());
        // A List of Lists, a List of arrays or an array of Lists passes this check, while Unity
        // does not serialize nested containers.
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Type(t.GetGenericArguments()[0]);
        if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || (t.Namespace ?? "").StartsWith("System")) return false;
        return t.IsSerializable;
    }
}
