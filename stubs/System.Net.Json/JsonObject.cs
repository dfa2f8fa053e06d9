// Stand-in for the System.Net.Json library: a JSON object or array wrapper backed by Newtonsoft's JToken.
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace System.Net.Json
{
    public class JsonObject
    {
        private readonly JContainer token;

        public JsonObject() : this(new JObject()) { }
        private JsonObject(JContainer token) { this.token = token; }

        public static JsonObject Parse(string json) => new JsonObject((JContainer)JToken.Parse(json));
        public static JsonObject NewArray() => new JsonObject(new JArray());

        public bool IsArray => token is JArray;
        public int Count => token.Count;
        public IEnumerable<string> Keys
        {
            get { if (token is JObject o) foreach (var p in o.Properties()) yield return p.Name; }
        }
        public bool ContainsKey(string key) => token is JObject o && o.ContainsKey(key);

        // Values come out as string, long, double, bool, null, or JsonObject (nested object/array, shared, not copied).
        public object this[string key]
        {
            get => token is JObject o && o.TryGetValue(key, out var t) ? Unwrap(t) : null;
            set => ((JObject)token)[key] = Wrap(value);
        }

        // Setting at index == Count appends.
        public object this[int index]
        {
            get => token is JArray a && index >= 0 && index < a.Count ? Unwrap(a[index]) : null;
            set
            {
                var a = (JArray)token;
                if (index == a.Count) a.Add(Wrap(value)); else a[index] = Wrap(value);
            }
        }

        public override string ToString() => token.ToString(Formatting.Indented);

        private static object Unwrap(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Object:
                case JTokenType.Array: return new JsonObject((JContainer)t);
                case JTokenType.Integer: return Convert.ToInt64(((JValue)t).Value, CultureInfo.InvariantCulture);
                case JTokenType.Float: return Convert.ToDouble(((JValue)t).Value, CultureInfo.InvariantCulture);
                case JTokenType.Boolean: return (bool)t;
                case JTokenType.Null:
                case JTokenType.Undefined: return null;
                default: return (string)t;
            }
        }

        private static JToken Wrap(object v) => v is JsonObject j ? j.token : v == null ? JValue.CreateNull() : new JValue(v);
    }
}
