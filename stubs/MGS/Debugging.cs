// Stand-in for the maker's framework: tagged logging to the engine's Debug log, and event tracking.
using UnityEngine;

namespace MGS.Debugging
{
    /// <summary>Writes "[tag] message" to UnityEngine.Debug.</summary>
    public static class M
    {
        public static void Log(string tag, object message) { Debug.Log(_Text(tag, message)); }
        public static void LogF(string tag, string format, params object[] args) { Debug.Log(_Text(tag, string.Format(format, args))); }
        public static void LogWarning(string tag, object message) { Debug.LogWarning(_Text(tag, message)); }
        public static void LogWarningF(string tag, string format, params object[] args) { Debug.LogWarning(_Text(tag, string.Format(format, args))); }
        public static void LogError(string tag, object message) { Debug.LogError(_Text(tag, message)); }
        public static void LogErrorF(string tag, string format, params object[] args) { Debug.LogError(_Text(tag, string.Format(format, args))); }
        public static void LogErrorF(string tag, Object context, string format, params object[] args) { Debug.LogError(_Text(tag, string.Format(format, args)), context); }

        private static string _Text(string tag, object message) { return "[" + tag + "] " + message; }
    }

    public class DebugSystem : Singleton<DebugSystem>
    {
        private readonly EventTracking m_Tracking = new EventTracking();
        public EventTracking Tracking { get { return m_Tracking; } }

        /// <summary>Logs tracked events under the tag "Tracking".</summary>
        public class EventTracking
        {
            public void LogEvent(string message) { M.Log("Tracking", message); }
        }
    }
}
