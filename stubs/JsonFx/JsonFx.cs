// Replacement for the JsonFx reader and writer, handing on to System.Text.Json. For untyped targets
// (object, object[], dictionaries of string to object) objects read as Dictionary<string, object>
// (or as T itself), arrays as object[], integers as int when they fit and long otherwise, other
// numbers as double. Any other target is filled by System.Text.Json: public fields and properties
// by name, enums by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JsonFx.Json
{
    public class JsonReader
    {
        static readonly JsonSerializerOptions s_Typed = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };

        public static T Deserialize<T>(string value)
        {
            var type = typeof(T);
            if (type != typeof(object) && type != typeof(object[]) && !typeof(IDictionary<string, object>).IsAssignableFrom(type))
            {
                return JsonSerializer.Deserialize<T>(value, s_Typed);
            }
            using (var document = JsonDocument.Parse(value))
            {
                return (T)Read(document.RootElement, typeof(T));
            }
        }

        static object Read(JsonElement element, Type type)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = typeof(IDictionary).IsAssignableFrom(type) && !type.IsAbstract ? (IDictionary)Activator.CreateInstance(type) : new Dictionary<string, object>();
                    foreach (var property in element.EnumerateObject()) dict.Add(property.Name, Read(property.Value, typeof(object)));
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var item in element.EnumerateArray()) list.Add(Read(item, typeof(object)));
                    return list.ToArray();
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    int i;
                    long l;
                    if (element.TryGetInt32(out i)) return i;
                    if (element.TryGetInt64(out l)) return l;
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }

    public class JsonWriterSettings
    {
        public bool PrettyPrint { get; set; }

        public string Tab { get; set; } = "\t";

        public string NewLine { get; set; } = Environment.NewLine;
    }

    /// <summary>
    /// Writes dictionaries as objects, other enumerables as arrays, enums as their names and any
    /// other object by its public fields and properties.
    /// </summary>
    public class JsonWriter
    {
        readonly StringBuilder m_Output;
        readonly JsonWriterSettings m_Settings;

        public JsonWriter(StringBuilder output, JsonWriterSettings settings)
        {
            m_Output = output;
            m_Settings = settings;
        }

        public void Write(object value)
        {
            var options = new JsonWriterOptions { Indented = m_Settings.PrettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            if (m_Settings.PrettyPrint)
            {
                // System.Text.Json indents with one repeated character: Tab "\t" gives one tab per
                // level and "    " gives four spaces. JsonFx writes the Tab string itself for each
                // level. Here, a Tab that mixes characters becomes its first character repeated,
                // and an empty Tab throws. A character other than space or tab, or a NewLine other
                // than "\n" or "\r\n", makes the options throw.
                options.IndentCharacter = m_Settings.Tab[0];
                options.IndentSize = m_Settings.Tab.Length;
                options.NewLine = m_Settings.NewLine;
            }
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, options)) WriteValue(writer, value);
                m_Output.Append(Encoding.UTF8.GetString(stream.ToArray()));
            }
        }

        static void WriteValue(Utf8JsonWriter writer, object value)
        {
            if (value == null) writer.WriteNullValue();
            else if (value is string || value is char || value is Enum) writer.WriteStringValue(value.ToString());
            else if (value is bool b) writer.WriteBooleanValue(b);
            else if (value is float f) writer.WriteNumberValue(f);
            else if (value is double d) writer.WriteNumberValue(d);
            else if (value is decimal m) writer.WriteNumberValue(m);
            else if (value.GetType().IsPrimitive) writer.WriteNumberValue(Convert.ToInt64(value));
            else if (value is IDictionary dict)
            {
                writer.WriteStartObject();
                foreach (DictionaryEntry entry in dict)
                {
                    writer.WritePropertyName(entry.Key.ToString());
                    WriteValue(writer, entry.Value);
                }
                writer.WriteEndObject();
            }
            else if (value is IEnumerable items)
            {
                writer.WriteStartArray();
                foreach (var item in items) WriteValue(writer, item);
                writer.WriteEndArray();
            }
            else
            {
                writer.WriteStartObject();
                foreach (var field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    writer.WritePropertyName(field.Name);
                    WriteValue(writer, field.GetValue(value));
                }
                foreach (var property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!property.CanRead || property.GetIndexParameters().Length > 0) continue;
                    writer.WritePropertyName(property.Name);
                    WriteValue(writer, property.GetValue(value));
                }
                writer.WriteEndObject();
            }
        }
    }
}
