// Stand-in for the MiniJSON library: Json.Deserialize/Serialize over Dictionary<string, object> and List<object>,
// tokenized by Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace MiniJSON
{
    public static class Json
    {
        // Objects -> Dictionary<string, object>, arrays -> List<object>, integers -> long, other numbers -> double,
        // bool, string, null. Bad JSON gives null.
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double };
                if (!reader.Read()) return null;
                var value = ReadValue(reader);
                return reader.Read() ? null : value;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object ReadValue(JsonTextReader r)
        {
            switch (r.TokenType)
            {
                case JsonToken.StartObject:
                    var dict = new Dictionary<string, object>();
                    while (r.Read() && r.TokenType != JsonToken.EndObject)
                    {
                        string key = (string)r.Value;
                        r.Read();
                        dict[key] = ReadValue(r);
                    }
                    return dict;
                case JsonToken.StartArray:
                    var list = new List<object>();
                    while (r.Read() && r.TokenType != JsonToken.EndArray) list.Add(ReadValue(r));
                    return list;
                case JsonToken.Integer:
                    if (r.Value is System.Numerics.BigInteger) return Convert.ToDouble(r.Value.ToString(), CultureInfo.InvariantCulture);
                    return Convert.ToInt64(r.Value, CultureInfo.InvariantCulture);
                case JsonToken.Float:
                    return Convert.ToDouble(r.Value, CultureInfo.InvariantCulture);
                case JsonToken.Null:
                case JsonToken.Undefined:
                    return null;
                default:
                    return r.Value;
            }
        }

        public static string Serialize(object obj)
        {
            var sb = new StringBuilder();
            Write(sb, obj);
            return sb.ToString();
        }

        private static void Write(StringBuilder sb, object v)
        {
            switch (v)
            {
                case null: sb.Append("null"); break;
                case string s: sb.Append(JsonConvert.ToString(s)); break;
                case bool b: sb.Append(b ? "true" : "false"); break;
                case char c: sb.Append(JsonConvert.ToString(c.ToString())); break;
                case IDictionary d:
                    sb.Append('{');
                    bool first = true;
                    foreach (DictionaryEntry e in d)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        sb.Append(JsonConvert.ToString(e.Key.ToString())).Append(':');
                        Write(sb, e.Value);
                    }
                    sb.Append('}');
                    break;
                // Any IEnumerable is written as an array here. MiniJSON does that only for an
                // IList and writes other objects as the JSON string of their ToString.
                case IEnumerable list:
                    sb.Append('[');
                    bool firstItem = true;
                    foreach (var item in list)
                    {
                        if (!firstItem) sb.Append(',');
                        firstItem = false;
                        Write(sb, item);
                    }
                    sb.Append(']');
                    break;
                case float f: sb.Append(f.ToString("R", CultureInfo.InvariantCulture)); break;
                case double d2: sb.Append(d2.ToString("R", CultureInfo.InvariantCulture)); break;
                // Enum values are written as numbers in this stub, whereas MiniJSON writes an enum
                // as a string holding its name.
                case Enum: sb.Append(Convert.ToInt64(v, CultureInfo.InvariantCulture)); break;
                case IConvertible n when v is sbyte or byte or short or ushort or int or uint or long or ulong or decimal:
                    sb.Append(n.ToString(CultureInfo.InvariantCulture)); break;
                default: sb.Append(JsonConvert.ToString(v.ToString())); break;
            }
        }
    }
}
