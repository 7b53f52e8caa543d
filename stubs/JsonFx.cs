// Stand-in for JsonFx.Json over System.Text.Json: an array of objects reads as Dictionary<string, object>[],
// other arrays as object[], whole numbers as int; byte arrays are written as arrays of numbers.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace JsonFx.Json
{
    public static class JsonReader
    {
        public static object Deserialize(string text)
        {
            using (JsonDocument doc = JsonDocument.Parse(text, new JsonDocumentOptions { AllowTrailingCommas = true }))
            {
                return Read(doc.RootElement);
            }
        }

        static object Read(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    return e.EnumerateObject().ToDictionary(p => p.Name, p => Read(p.Value));
                case JsonValueKind.Array:
                    object[] items = e.EnumerateArray().Select(Read).ToArray();
                    if (items.Length > 0 && items.All(x => x is Dictionary<string, object>))
                    {
                        return items.Cast<Dictionary<string, object>>().ToArray();
                    }
                    return items;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    return e.TryGetInt32(out int i) ? (object)i : e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }

    public static class JsonWriter
    {
        public static string Serialize(object value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
                {
                    Write(writer, value);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        static void Write(Utf8JsonWriter w, object value)
        {
            if (value == null)
            {
                w.WriteNullValue();
            }
            else if (value is string s)
            {
                w.WriteStringValue(s);
            }
            else if (value is bool b)
            {
                w.WriteBooleanValue(b);
            }
            else if (value is IDictionary dict)
            {
                w.WriteStartObject();
                foreach (DictionaryEntry entry in dict)
                {
                    w.WritePropertyName(entry.Key.ToString());
                    Write(w, entry.Value);
                }
                w.WriteEndObject();
            }
            else if (value is IEnumerable list)
            {
                w.WriteStartArray();
                foreach (object item in list)
                {
                    Write(w, item);
                }
                w.WriteEndArray();
            }
            else
            {
                w.WriteRawValue(System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            }
        }
    }
}
