// Stand-in for the GameSparks client SDK: JSON data objects that requests carry and responses hold.
using System;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
    /// <summary>A view on a JSON object. Nested objects are views on the same JSON, not copies.</summary>
    public class GSData
    {
        internal readonly JObject Obj;

        public GSData() : this(null) { }
        internal GSData(JObject obj) { Obj = obj ?? new JObject(); }

        public string JSON { get { return Obj.ToString(Formatting.None); } }

        /// <summary>The nested object under key, or null if there is none.</summary>
        public GSData GetGSData(string key)
        {
            JObject o = Obj[key] as JObject;
            return o == null ? null : new GSData(o);
        }

        /// <summary>A string or other plain value as text; null if missing, null or an object/array.</summary>
        public string GetString(string key)
        {
            JValue v = Obj[key] as JValue;
            return v == null || v.Value == null ? null : Convert.ToString(v.Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public int? GetInt(string key)
        {
            JValue v = Obj[key] as JValue;
            if(v == null || (v.Type != JTokenType.Integer && v.Type != JTokenType.Float)) return null;
            return (int)v;
        }

        public bool? GetBoolean(string key)
        {
            JValue v = Obj[key] as JValue;
            return v != null && v.Type == JTokenType.Boolean ? (bool)v : (bool?)null;
        }

        public override string ToString() { return JSON; }

        /// <summary>JSON form of a value: GSData as its object (copied), enums by name, lists as arrays.</summary>
        internal static JToken ToToken(object value)
        {
            if(value == null) return JValue.CreateNull();
            if(value is GSData d) return d.Obj.DeepClone();
            if(value is JToken t) return t.DeepClone();
            if(value is Enum) return new JValue(value.ToString());
            if(value is IEnumerable list && !(value is string))
            {
                JArray a = new JArray();
                foreach(object item in list) a.Add(ToToken(item));
                return a;
            }
            return JToken.FromObject(value);
        }
    }

    /// <summary>Data a request sends: a JSON object built up by Add calls.</summary>
    public class GSRequestData : GSData
    {
        public GSRequestData() { }
        public GSRequestData(string json) : base(string.IsNullOrEmpty(json) ? null : JObject.Parse(json)) { }

        /// <summary>Sets key to value (replacing any earlier value); see ToToken for the JSON form.</summary>
        public GSRequestData Add(string key, object value) { Obj[key] = ToToken(value); return this; }
        public GSRequestData AddString(string key, string value) { return Add(key, value); }
        public GSRequestData AddBoolean(string key, bool value) { return Add(key, value); }
    }
}
