// Stand-in for the Unity engine, written for this project: the host's controls, time, input, screen, scenes, log.
using System;
using System.Collections.Generic;

namespace UnityEngine;

// The only calls a host (example/, tests/) makes; the game never calls these.
public static class EngineHost
{
    static readonly Dictionary<int, Action> s_Scenes = new Dictionary<int, Action>();

    public static List<Exception> Exceptions { get; } = new List<Exception>();
    public static string LastOpenedUrl { get; internal set; }
    public static int CurrentScene { get; private set; } = -1;

    // One frame: Start, Update, coroutines, tweens, scene loading, animators, then pending destroys.
    public static void Step(float dt) => Life.Frame(dt);
    public static void Run(float seconds, float dt = 1f / 30f)
    {
        for (int i = 0, n = (int)Math.Ceiling(seconds / dt - 1e-4); i < n; i++) Step(dt);
    }
    public static void PressKey(KeyCode key) => Input.s_Next.Add(key);
    public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

    public static void RegisterScene(int index, Action build) => s_Scenes[index] = build;
    internal static bool HasScene(int index) => s_Scenes.ContainsKey(index);
    // Destroys the current scene (not DontDestroyOnLoad objects) and builds scene `index` now.
    public static void LoadScene(int index)
    {
        if (!HasScene(index)) throw new ArgumentException("No scene registered for index " + index);
        foreach (var g in Life.Objects.ToArray())
            if (g.m_Transform.m_Parent is null && !g.m_Asset && !g.m_Keep) Life.DestroyNow(g);
        CurrentScene = index;
        Build(s_Scenes[index]);
    }

    // Objects made inside `build` get Awake/OnEnable only when it returns, after their fields are set (as a loaded scene).
    public static void Build(Action build)
    {
        Life.Loading++;
        try { build(); }
        finally { Life.Loading--; }
        if (Life.Loading == 0) Life.SyncAll();
    }

    // Marks a tree as an asset: never in a scene, no lifecycle; Instantiate of it gives a live object.
    public static GameObject MakePrefab(GameObject root)
    {
        Life.MarkAsset(root);
        Life.Sync(root, true);
        return root;
    }
    public static void RegisterPrefab(string path, GameObject prefab) => Resources.s_Prefabs[path] = MakePrefab(prefab);
    public static void SetResourcesFolder(string folder) { Resources.s_Root = folder; Resources.s_Cache.Clear(); }
    public static void SetClipLength(string stateName, float seconds) => Animator.s_Lengths[stateName] = seconds;
    // A state's animation events: at `time` seconds into its clip, `method` (with `arg` unless null) on the animator's object's scripts.
    public static void SetClipEvents(string stateName, params (float time, string method, string arg)[] events) => Animator.s_Events[stateName] = events;
    // null keeps PlayerPrefs in memory only; default "playerprefs.json" in the working folder.
    public static void SetPlayerPrefsFile(string path) { PlayerPrefs.s_File = path; PlayerPrefs.s_Data = null; }

    // Destroys every object and clears all state. clearPlayerPrefs: wipe memory and file (a new device);
    // false: PlayerPrefs reload from the file on next use (an app restart).
    public static void Reset(bool clearPlayerPrefs = true)
    {
        for (int n = 0; n < 5 && Life.Objects.Count > 0; n++)
            foreach (var g in Life.Objects.ToArray())
                if (g.m_Transform.m_Parent is null && !g.m_Asset) Life.DestroyNow(g);
        foreach (var g in Life.Objects) { g.m_Destroyed = true; foreach (var c in g.m_Comps) c.m_Destroyed = true; }
        Life.Objects.Clear(); Life.Behaviours.Clear(); Life.Routines.Clear(); Life.Pending.Clear(); Life.Loading = 0;
        LeanTween.cancelAll();
        SceneManagement.SceneManager.s_Ops.Clear();
        s_Scenes.Clear();
        Resources.s_Prefabs.Clear(); Resources.s_Cache.Clear(); Resources.s_Root = null;
        Animator.s_Lengths.Clear(); Animator.s_Events.Clear();
        Input.s_Next.Clear(); Input.s_Now.Clear();
        Exceptions.Clear();
        LastOpenedUrl = null;
        CurrentScene = -1;
        Time.deltaTime = 0; Time.time = 0; Time.frameCount = 0;
        SetScreen(1920, 1080);
        if (clearPlayerPrefs) PlayerPrefs.Wipe(); else PlayerPrefs.s_Data = null;
    }
}

public static class Time
{
    public static float deltaTime { get; internal set; }
    public static float time { get; internal set; }
    public static int frameCount { get; internal set; }
}

public static class Screen
{
    public static int width { get; internal set; } = 1920;
    public static int height { get; internal set; } = 1080;
}

public enum KeyCode
{
    None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
    Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
}

public static class Input
{
    internal static readonly HashSet<KeyCode> s_Next = new HashSet<KeyCode>(), s_Now = new HashSet<KeyCode>();
    // True during the frame after EngineHost.PressKey.
    public static bool GetKeyDown(KeyCode key) => s_Now.Contains(key);
}

public static class Application
{
    public static bool isEditor => false;
    public static void OpenURL(string url) { EngineHost.LastOpenedUrl = url; Debug.Log("OpenURL: " + url); }
}

public static class Debug
{
    static void Write(string kind, object message) => Console.WriteLine(kind + message);
    public static void Log(object message) => Write("[Log] ", message);
    public static void Log(object message, Object context) => Write("[Log] ", message);
    public static void LogWarning(object message) => Write("[Warning] ", message);
    public static void LogWarning(object message, Object context) => Write("[Warning] ", message);
    public static void LogError(object message) => Write("[Error] ", message);
    public static void LogError(object message, Object context) => Write("[Error] ", message);
    public static void LogException(Exception exception) => Write("[Exception] ", exception);
    public static void LogException(Exception exception, Object context) => Write("[Exception] ", exception);
    public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
    public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
    public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
}

public class AsyncOperation : YieldInstruction
{
    internal int m_Scene;
    Action<AsyncOperation> m_Completed;
    public bool isDone { get; internal set; }
    public float progress { get; internal set; }
    public bool allowSceneActivation { get; set; } = true;
    public int priority { get; set; }
    // Added after completion, a handler runs at once.
    public event Action<AsyncOperation> completed
    {
        add { if (isDone) value(this); else m_Completed += value; }
        remove { m_Completed -= value; }
    }
    internal void Complete()
    {
        isDone = true;
        progress = 1f;
        try { m_Completed?.Invoke(this); } catch (Exception e) { Life.Report(e); }
    }
}
