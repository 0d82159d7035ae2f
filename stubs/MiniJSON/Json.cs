// Stand-in for the MiniJSON plug-in (MiniJSON.Json). Deserialize gives Dictionary<string,object>,
// List<object>, long, double, bool, string and null (null also for text that is not valid JSON);
// System.Text.Json's reader does the parsing. Serialize writes those types, and the public fields
// of other objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                var reader = new Utf8JsonReader(Encoding.UTF8.GetBytes(json), new JsonReaderOptions { AllowTrailingCommas = true });
                if (!reader.Read()) return null;
                var value = Read(ref reader);
                return reader.Read() ? null : value;
            }
            catch (JsonException) { return null; }
        }

        static object Read(ref Utf8JsonReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.StartObject:
                    var dict = new Dictionary<string, object>();
                    while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
                    {
                        string key = reader.GetString();
                        reader.Read();
                        dict[key] = Read(ref reader);
                    }
                    return dict;
                case JsonTokenType.StartArray:
                    var list = new List<object>();
                    while (reader.Read() && reader.TokenType != JsonTokenType.EndArray) list.Add(Read(ref reader));
                    return list;
                case JsonTokenType.String: return reader.GetString();
                case JsonTokenType.True: return true;
                case JsonTokenType.False: return false;
                case JsonTokenType.Null: return null;
                case JsonTokenType.Number:
                    var raw = Encoding.UTF8.GetString(reader.ValueSpan);
                    if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) return l;
                    return double.Parse(raw, CultureInfo.InvariantCulture);
                default: throw new JsonException("Unexpected token " + reader.TokenType);
            }
        }

        public static string Serialize(object obj)
        {
            var builder = new StringBuilder();
            Write(builder, obj, 0);
            return builder.ToString();
        }

        static void Write(StringBuilder b, object value, int depth)
        {
            switch (value)
            {
                case null: b.Append("null"); return;
                case string s: WriteString(b, s); return;
                case bool v: b.Append(v ? "true" : "false"); return;
                case char c: WriteString(b, c.ToString()); return;
                case Enum e: WriteString(b, e.ToString()); return;
                case float f: b.Append(f.ToString("R", CultureInfo.InvariantCulture)); return;
                case double d: b.Append(d.ToString("R", CultureInfo.InvariantCulture)); return;
                case decimal m: b.Append(m.ToString(CultureInfo.InvariantCulture)); return;
                case IDictionary dict:
                    b.Append('{');
                    bool first = true;
                    foreach (DictionaryEntry entry in dict)
                    {
                        if (!first) b.Append(',');
                        first = false;
                        WriteString(b, entry.Key.ToString());
                        b.Append(':');
                        Write(b, entry.Value, depth + 1);
                    }
                    b.Append('}');
                    return;
                // Any IEnumerable becomes a JSON array here, while MiniJSON writes only an IList
                // as an array and turns other collections into the string from their ToString().
                case IEnumerable list:
                    b.Append('[');
                    bool firstItem = true;
                    foreach (var item in list)
                    {
                        if (!firstItem) b.Append(',');
                        firstItem = false;
                        Write(b, item, depth + 1);
                    }
                    b.Append(']');
                    return;
            }
            var type = value.GetType();
            if (type.IsPrimitive) { b.Append(Convert.ToString(value, CultureInfo.InvariantCulture)); return; }
            if (depth > 16) { WriteString(b, value.ToString()); return; }
            // An object of any other type is written as a JSON object of its public instance
            // fields, skipping [NonSerialized] ones, and beyond a nesting depth of 16 as its
            // ToString() text. MiniJSON instead writes any such object as the string from its
            // ToString().
            b.Append('{');
            bool firstField = true;
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (field.IsNotSerialized) continue;
                if (!firstField) b.Append(',');
                firstField = false;
                WriteString(b, field.Name);
                b.Append(':');
                Write(b, field.GetValue(value), depth + 1);
            }
            b.Append('}');
        }

        static void WriteString(StringBuilder b, string s)
        {
            b.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': b.Append("\\\""); break;
                    case '\\': b.Append("\\\\"); break;
                    case '\b': b.Append("\\b"); break;
                    case '\f': b.Append("\\f"); break;
                    case '\n': b.Append("\\n"); break;
                    case '\r': b.Append("\\r"); break;
                    case '\t': b.Append("\\t"); break;
                    default:
                        if (c < ' ' || c > 126) b.Append("\\u").Append(((int)c).ToString("x4"));
                        else b.Append(c);
                        break;
                }
            }
            b.Append('"');
        }
    }
}
