// Stand-in for the Unity engine, written for this project: assets, resources, player prefs, JSON, animator, audio.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine;

public class Texture : Object
{
    public int width { get; internal set; }
    public int height { get; internal set; }
}

public class Texture2D : Texture
{
    public Texture2D(int width, int height) { this.width = width; this.height = height; }
}

public static class ImageConversion
{
    // Reads the size from the PNG header; pixels are not decoded.
    public static bool LoadImage(this Texture2D tex, byte[] data)
    {
        // JPEG data gives false here, while Unity's LoadImage accepts JPEG as well as PNG.
        if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
        tex.width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
        tex.height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
        return true;
    }
}

public sealed class Sprite : Object
{
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    public Vector2 pivot { get; private set; }
    public float pixelsPerUnit { get; private set; }
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
        new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, m_Name = texture?.m_Name ?? "" };
}

public class TextAsset : Object
{
    internal byte[] m_Bytes;
    public TextAsset() : this("") { }
    public TextAsset(string text) { this.text = text; }
    public string text { get; }
    public byte[] bytes => m_Bytes ?? System.Text.Encoding.UTF8.GetBytes(text);
}

public sealed class Shader : Object
{
    /// <summary>
    /// Any name gives a new shader here, unlike Unity, which returns null when no shader of that
    /// name exists.
    /// </summary>
    public static Shader Find(string name) => new Shader { m_Name = name };
}

public class Material : Object
{
    public Material(Shader shader) { this.shader = shader; }
    /// <summary>
    /// Only the shader, main texture, colour and name are copied, while Unity's copy constructor
    /// copies every property of the source material.
    /// </summary>
    public Material(Material source) { shader = source.shader; mainTexture = source.mainTexture; color = source.color; m_Name = source.m_Name; }
    public Shader shader { get; set; }
    public Texture mainTexture { get; set; }
    public Color color { get; set; } = Color.white;
}

public class MeshRenderer : Component
{
    public bool enabled { get; set; } = true;
    public Material sharedMaterial { get; set; }
}

public sealed class Animator : Behaviour
{
    internal static readonly Dictionary<string, float> s_Lengths = new Dictionary<string, float>();
    internal static readonly Dictionary<string, (float time, string method, string arg)[]> s_Events = new Dictionary<string, (float, string, string)[]>();
    string m_State = "";
    float m_Time;
    public float speed { get; set; } = 1f;

    /// <summary>
    /// The stub holds a single state, so layer is ignored here, as is layerIndex in
    /// GetCurrentAnimatorStateInfo, while Unity tracks a state for each layer.
    /// </summary>
    public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
    {
        if (!float.IsNegativeInfinity(normalizedTime)) m_Time = normalizedTime;
        else if (stateName != m_State) m_Time = 0f;
        m_State = stateName;
    }
    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(m_State, m_Time, Length(m_State), speed);
    // Clip length per state name, set by EngineHost.SetClipLength; 1 s by default.
    static float Length(string state) => s_Lengths.TryGetValue(state, out var l) && l > 0 ? l : 1f;
    // A state plays from 0 when the animator becomes enabled (as a controller starts its state).
    void OnEnable() => m_Time = 0f;
    // Events (EngineHost.SetClipEvents) that the time passes are sent to the scripts on this object.
    internal void Tick(float dt)
    {
        float length = Length(m_State), from = m_Time * length;
        m_Time += dt * speed / length;
        if (!s_Events.TryGetValue(m_State, out var events)) return;
        foreach (var e in events)
            if (e.time >= from && e.time < m_Time * length)
                foreach (var c in m_GO.m_Comps.ToArray()) if (c is MonoBehaviour b && !b.m_Destroyed) Life.Call(b, e.method, e.arg);
    }
}

public struct AnimatorStateInfo
{
    readonly string m_Name;
    public AnimatorStateInfo(string name, float normalizedTime, float length, float speed)
    { m_Name = name; this.normalizedTime = normalizedTime; this.length = length; this.speed = speed; }
    public float normalizedTime { get; }
    public float length { get; }
    public float speed { get; }
    public bool IsName(string name) => name == m_Name || name.EndsWith("." + m_Name);
}

public sealed class AudioClip : Object
{
    public int samples { get; private set; }
    public int channels { get; private set; }
    public int frequency { get; private set; }
    public float length => frequency > 0 ? (float)samples / frequency : 0f;
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
        new AudioClip { m_Name = name, samples = lengthSamples, channels = channels, frequency = frequency };
}

public sealed class AudioSource : Behaviour
{
    float m_Volume = 1f, m_Start;
    bool m_Playing;
    public AudioClip clip { get; set; }
    public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
    /// <summary>
    /// Pitch does not change how long isPlaying stays true here, unlike Unity, where a pitch of 2
    /// plays a clip in half its length.
    /// </summary>
    public float pitch { get; set; } = 1f;
    public bool mute { get; set; }
    public bool loop { get; set; }
    // Playing from Play until the clip's length has passed in stepped time (or Stop), unless looping.
    public bool isPlaying => m_Playing && clip is not null && m_On && (loop || Time.time - m_Start < clip.length);
    public void Play() { m_Playing = true; m_Start = Time.time; }
    public void Stop() => m_Playing = false;
    /// <summary>
    /// Pause is the same as Stop here, while Unity keeps the paused position so that playback can
    /// resume.
    /// </summary>
    public void Pause() => m_Playing = false;
    /// <summary>
    /// Does nothing here: no sound plays and isPlaying is not affected, while Unity plays the clip
    /// once alongside the source's own clip.
    /// </summary>
    public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
}

public sealed class CanvasGroup : Behaviour
{
    public float alpha { get; set; } = 1f;
    public bool interactable { get; set; } = true;
    public bool blocksRaycasts { get; set; } = true;
    public bool ignoreParentGroups { get; set; }
}

[RequireComponent(typeof(RectTransform))]
public sealed class Canvas : Behaviour
{
    public int sortingOrder { get; set; }
    public bool overrideSorting { get; set; }
}

public class TouchScreenKeyboard { }

public static class PlayerPrefs
{
    internal class Store
    {
        public Dictionary<string, int> i = new Dictionary<string, int>();
        public Dictionary<string, float> f = new Dictionary<string, float>();
        public Dictionary<string, string> s = new Dictionary<string, string>();
    }
    internal static string s_File = "playerprefs.json";
    internal static Store s_Data;

    // Loaded from the file on first use; every change is written back.
    static Store D
    {
        get
        {
            if (s_Data != null) return s_Data;
            s_Data = new Store();
            try { if (s_File != null && File.Exists(s_File)) s_Data = JsonConvert.DeserializeObject<Store>(File.ReadAllText(s_File)) ?? new Store(); }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs file unreadable: " + e.Message); }
            return s_Data;
        }
    }

    public static int GetInt(string key, int defaultValue = 0) => D.i.TryGetValue(key, out var v) ? v : defaultValue;
    public static float GetFloat(string key, float defaultValue = 0f) => D.f.TryGetValue(key, out var v) ? v : defaultValue;
    public static string GetString(string key, string defaultValue = "") => D.s.TryGetValue(key, out var v) ? v : defaultValue;
    public static void SetInt(string key, int value) { Remove(key); D.i[key] = value; Save(); }
    public static void SetFloat(string key, float value) { Remove(key); D.f[key] = value; Save(); }
    public static void SetString(string key, string value) { Remove(key); D.s[key] = value; Save(); }
    public static bool HasKey(string key) => D.i.ContainsKey(key) || D.f.ContainsKey(key) || D.s.ContainsKey(key);
    public static void DeleteKey(string key) { Remove(key); Save(); }
    public static void DeleteAll() { s_Data = new Store(); Save(); }
    static void Remove(string key) { D.i.Remove(key); D.f.Remove(key); D.s.Remove(key); }
    public static void Save() { if (s_File != null) File.WriteAllText(s_File, JsonConvert.SerializeObject(D)); }
    internal static void Wipe() { s_Data = new Store(); if (s_File != null && File.Exists(s_File)) File.Delete(s_File); }
}

public static class Resources
{
    internal static string s_Root;
    internal static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();
    internal static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
    /// <summary>
    /// Only these extensions are searched, so a JPEG texture is not found and any other asset type,
    /// such as AudioClip or Material, gives null, while Unity's Resources loads every asset type it
    /// imported.
    /// </summary>
    static readonly string[] s_TextExtensions = { ".txt", ".json", ".csv", ".bytes", ".xml" }, s_ImageExtensions = { ".png" };

    public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

    // Prefabs the host registered, else files under Resources/ (default: next to the binaries); missing gives null.
    public static Object Load(string path, Type type)
    {
        if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            return s_Prefabs.TryGetValue(path, out var g) && g ? (type == typeof(GameObject) ? g : g.GetComponent(type)) : null;
        var key = type.Name + ":" + path;
        if (s_Cache.TryGetValue(key, out var o) && o) return o;
        var root = s_Root ?? Path.Combine(AppContext.BaseDirectory, "Resources");
        var file = Array.Find(Array.ConvertAll(type == typeof(TextAsset) ? s_TextExtensions : s_ImageExtensions, e => Path.Combine(root, path + e)), File.Exists);
        if (file == null) return null;
        if (type == typeof(TextAsset)) o = new TextAsset(File.ReadAllText(file)) { m_Bytes = File.ReadAllBytes(file) };
        else
        {
            var tex = new Texture2D(0, 0) { m_Name = Path.GetFileName(path) };
            tex.LoadImage(File.ReadAllBytes(file));
            if (type == typeof(Sprite)) o = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            else if (type.IsAssignableFrom(typeof(Texture2D))) o = tex;
            else return null;
        }
        o.m_Name = Path.GetFileName(path);
        return s_Cache[key] = o;
    }
}

public static class JsonUtility
{
    static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
    {
        ContractResolver = new FieldResolver(),
        Converters = { new ObjectRef() },
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
    };

    // The engine's rule: public and [SerializeField] fields of serializable types, no properties.
    public static string ToJson(object obj) => ToJson(obj, false);
    public static string ToJson(object obj, bool prettyPrint) =>
        obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);

    class FieldResolver : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var l = new List<MemberInfo>();
            for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
            {
                var level = new List<MemberInfo>();
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Ser.Field(f) && !l.Exists(m => m.Name == f.Name)) level.Add(f);
                l.InsertRange(0, level);
            }
            return l;
        }
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var p = base.CreateProperty(member, memberSerialization);
            p.Readable = p.Writable = true;
            return p;
        }
    }

    // Object references are written as the engine does: their instance id.
    class ObjectRef : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);
        public override bool CanRead => false;
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => null;
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("instanceID");
            writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
            writer.WriteEndObject();
        }
    }
}
