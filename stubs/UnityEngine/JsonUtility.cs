// Stand-in for Unity's JsonUtility: public and [SerializeField] fields, nested [Serializable] types, arrays, List<T>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                WriteObject(writer, obj, 0);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            // Unity's FromJson throws for MonoBehaviour and ScriptableObject types instead of
            // creating them. This stub constructs any type it can, and uses a non-public
            // parameterless constructor if it has to.
            object obj = Activator.CreateInstance(typeof(T), true);
            FromJsonOverwrite(json, obj);
            return (T)obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrWhiteSpace(json)) return;
            using JsonDocument doc = JsonDocument.Parse(json);
            ReadObject(doc.RootElement, objectToOverwrite);
        }

        /// <summary>Fields Unity serializes, base class fields first.</summary>
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && !f.IsLiteral
                    && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) && Supported(f.FieldType));
        }

        static bool Plain(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsArray && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t));
        }

        static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        static bool Supported(Type t)
        {
            Type e = ElementType(t);
            return e != null ? Plain(e) : Plain(t);
        }

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.FieldType, f.GetValue(obj), depth + 1);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, Type type, object value, int depth)
        {
            Type element = ElementType(type);
            if (element != null)
            {
                w.WriteStartArray();
                if (value != null)
                {
                    foreach (object item in (IEnumerable)value) WriteValue(w, element, item, depth);
                }
                w.WriteEndArray();
            }
            else if (type == typeof(string)) w.WriteStringValue((string)value ?? "");
            else if (type == typeof(bool)) w.WriteBooleanValue((bool)value);
            else if (type == typeof(float)) w.WriteNumberValue((float)value);
            else if (type == typeof(double)) w.WriteNumberValue((double)value);
            else if (type.IsEnum || type.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(value));
            else if (typeof(Object).IsAssignableFrom(type))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", Object.Alive((Object)value) ? ((Object)value).GetInstanceID() : 0);
                w.WriteEndObject();
            }
            else if (value == null && depth > 10) w.WriteNullValue();
            else WriteObject(w, value ?? Activator.CreateInstance(type, true), depth);
        }

        static void ReadObject(JsonElement e, object target)
        {
            if (e.ValueKind != JsonValueKind.Object) return;
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (e.TryGetProperty(f.Name, out JsonElement v)) f.SetValue(target, ReadValue(v, f.FieldType, f.GetValue(target)));
            }
        }

        static object ReadValue(JsonElement v, Type type, object current)
        {
            Type element = ElementType(type);
            if (element != null)
            {
                if (v.ValueKind != JsonValueKind.Array) return current;
                var items = v.EnumerateArray().Select(x => ReadValue(x, element, null)).ToList();
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in items) list.Add(item);
                return list;
            }
            if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : current;
            if (type == typeof(bool)) return v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False ? v.GetBoolean() : current;
            if (type.IsEnum) return v.ValueKind == JsonValueKind.Number ? Enum.ToObject(type, v.GetInt64()) : current;
            if (type.IsPrimitive && v.ValueKind == JsonValueKind.Number)
            {
                if (type == typeof(float)) return (float)v.GetDouble();
                if (type == typeof(double)) return v.GetDouble();
                return Convert.ChangeType(v.TryGetInt64(out long l) ? l : (long)Math.Round(v.GetDouble()), type);
            }
            if (type.IsPrimitive) return current;
            if (typeof(Object).IsAssignableFrom(type)) return current;
            if (v.ValueKind != JsonValueKind.Object) return current;
            object obj = current ?? Activator.CreateInstance(type, true);
            ReadObject(v, obj);
            return obj;
        }
    }
}
