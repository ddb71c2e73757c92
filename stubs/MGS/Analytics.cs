// Stand-in for the maker's framework: analytics events, kept in a list and logged.
using System.Collections.Generic;
using System.Linq;
using MGS.Debugging;

namespace MGS.Analytics
{
    public class AnalyticsEvent
    {
        public AnalyticsEvent(string name) { Name = name; }

        public string Name { get; private set; }
        public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();

        public AnalyticsEvent AddParameter(string name, object value) { Parameters[name] = value; return this; }

        public override string ToString()
        {
            return Parameters.Count == 0 ? Name : Name + " {" + string.Join(", ", Parameters.Select(p => p.Key + "=" + p.Value)) + "}";
        }
    }

    public class AnalyticsSystem : Singleton<AnalyticsSystem>
    {
        /// <summary>Every event logged since start (or since the host cleared it).</summary>
        public static readonly List<AnalyticsEvent> Events = new List<AnalyticsEvent>();

        public void LogEvent(AnalyticsEvent e)
        {
            Events.Add(e);
            M.Log("Analytics", e);
        }
    }
}
