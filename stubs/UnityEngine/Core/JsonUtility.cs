// Stand-in for the Unity engine (UnityEngine): JsonUtility over the serializable fields (public or [SerializeField]); only the members the project calls.
using System;
using System.Collections;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static partial class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            var options = new JsonWriterOptions
            {
                Indented = prettyPrint,
                IndentSize = 4,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                SkipValidation = true,
            };
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, options))
            {
                var type = obj.GetType();
                if (type.IsPrimitive || type.IsEnum || obj is string || obj is IEnumerable)
                {
                    writer.WriteStartObject();
                    writer.WriteEndObject();
                }
                else
                {
                    WriteObject(writer, obj, 0);
                }
            }
            return System.Text.Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default;
            }
            var type = typeof(T);
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsArray || typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("JSON must represent an object type.");
            }
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true });
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                {
                    throw new ArgumentException("JSON must represent an object type.");
                }
                return (T)ReadValue(doc.RootElement, type, 0);
            }
        }

        static void WriteObject(Utf8JsonWriter writer, object obj, int depth)
        {
            writer.WriteStartObject();
            if (depth < 10)
            {
                // Fields come from the runtime type, so a field holding a subclass also writes the
                // subclass's fields. Unity writes a plain class field by its declared type.
                foreach (var f in Object.SerializedFields(obj.GetType()))
                {
                    writer.WritePropertyName(f.Name);
                    WriteValue(writer, f.GetValue(obj), f.FieldType, depth);
                }
            }
            writer.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter writer, object value, Type type, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                writer.WriteStartObject();
                writer.WriteNumber("instanceID", value is Object o && o ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
                return;
            }
            if (type == typeof(string))
            {
                writer.WriteStringValue((string)value ?? "");
                return;
            }
            if (type.IsEnum)
            {
                writer.WriteNumberValue(Convert.ToInt64(value));
                return;
            }
            switch (value)
            {
                case bool b:
                    writer.WriteBooleanValue(b);
                    return;
                case float f:
                    WriteFloat(writer, f);
                    return;
                case double d:
                    WriteFloat(writer, d);
                    return;
                case ulong ul:
                    writer.WriteNumberValue(ul);
                    return;
                case char c:
                    writer.WriteNumberValue(c);
                    return;
                case decimal m:
                    writer.WriteNumberValue(m);
                    return;
            }
            if (type.IsPrimitive)
            {
                writer.WriteNumberValue(Convert.ToInt64(value));
                return;
            }
            // Nested arrays and lists are written element by element here, whereas Unity's
            // serializer skips a field whose type is an array or list of arrays or lists.
            if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
            {
                var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                writer.WriteStartArray();
                if (value is IEnumerable items)
                {
                    foreach (var item in items)
                    {
                        WriteValue(writer, item, elementType, depth + 1);
                    }
                }
                writer.WriteEndArray();
                return;
            }
            value ??= Object.NewInstance(type);
            WriteObject(writer, value, depth + 1);
        }

        static void WriteFloat(Utf8JsonWriter writer, double d)
        {
            if (double.IsNaN(d) || double.IsInfinity(d))
            {
                writer.WriteRawValue(double.IsNaN(d) ? "NaN" : d > 0 ? "Infinity" : "-Infinity", skipInputValidation: true);
            }
            else
            {
                writer.WriteNumberValue(d);
            }
        }

        static void WriteFloat(Utf8JsonWriter writer, float f)
        {
            if (float.IsNaN(f) || float.IsInfinity(f))
            {
                WriteFloat(writer, (double)f);
            }
            else
            {
                writer.WriteNumberValue(f);
            }
        }

        static object ReadValue(JsonElement e, Type type, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                return null;
            }
            if (type == typeof(string))
            {
                return e.ValueKind == JsonValueKind.String ? e.GetString() : e.ValueKind == JsonValueKind.Null ? "" : e.GetRawText();
            }
            if (type == typeof(bool))
            {
                return e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0;
            }
            if (type.IsEnum)
            {
                return e.ValueKind == JsonValueKind.Number ? Enum.ToObject(type, e.GetInt64()) : Activator.CreateInstance(type);
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                if (e.ValueKind != JsonValueKind.Number)
                {
                    return Activator.CreateInstance(type);
                }
                if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
                {
                    return Convert.ChangeType(e.GetDouble(), type);
                }
                return e.TryGetInt64(out var l) ? Convert.ChangeType(l, type) : Convert.ChangeType(Math.Truncate(e.GetDouble()), type);
            }
            bool isList = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>);
            if (type.IsArray || isList)
            {
                var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(elementType));
                if (e.ValueKind == JsonValueKind.Array)
                {
                    foreach (var item in e.EnumerateArray())
                    {
                        list.Add(ReadValue(item, elementType, depth + 1));
                    }
                }
                if (isList)
                {
                    return list;
                }
                var array = Array.CreateInstance(elementType, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            var obj = Object.NewInstance(type);
            if (e.ValueKind == JsonValueKind.Object && depth < 10)
            {
                foreach (var f in Object.SerializedFields(type))
                {
                    if (e.TryGetProperty(f.Name, out var p))
                    {
                        f.SetValue(obj, ReadValue(p, f.FieldType, depth + 1));
                    }
                }
            }
            return obj;
        }
    }
}
