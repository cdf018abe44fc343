// Plain stand-in of Unity's JsonUtility: reads JSON into public and [SerializeField] fields as the engine's
// serializer does, and gives a new component the empty values that the engine's serializer gives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        /// <summary>
        /// Unity's FromJson throws for types derived from UnityEngine.Object, such as
        /// MonoBehaviour; here one is simply constructed and filled.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            var obj = New(typeof(T));
            FromJsonOverwrite(json, obj);
            return (T)obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using var doc = JsonDocument.Parse(json);
            Fill(objectToOverwrite, doc.RootElement);
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            // Fields marked [NonSerialized] are still read here, while Unity's serializer skips
            // them.
            for (var t = type; t != null; t = t.BaseType)
                foreach (var f in t.GetFields(Host.Members | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField)))) yield return f;
        }

        static object New(Type t) =>
            t.GetConstructor(Host.Members, null, Type.EmptyTypes, null)?.Invoke(null) ?? RuntimeHelpers.GetUninitializedObject(t);

        static void Fill(object obj, JsonElement json)
        {
            var fields = Fields(obj.GetType()).ToList();
            foreach (var p in json.EnumerateObject())
            {
                var field = fields.Find(f => f.Name == p.Name);
                field?.SetValue(obj, Read(p.Value, field.FieldType));
            }
        }

        static object Read(JsonElement e, Type t)
        {
            if (e.ValueKind == JsonValueKind.Null) return null;
            if (t == typeof(string)) return e.GetString();
            if (t == typeof(bool)) return e.GetBoolean();
            if (t.IsEnum) return Enum.ToObject(t, e.GetInt64());
            if (t.IsPrimitive) return Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
            if (t.IsArray)
            {
                var array = Array.CreateInstance(t.GetElementType(), e.GetArrayLength());
                var i = 0;
                foreach (var item in e.EnumerateArray()) array.SetValue(Read(item, t.GetElementType()), i++);
                return array;
            }
            if (typeof(IList).IsAssignableFrom(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in e.EnumerateArray()) list.Add(Read(item, t.GetGenericArguments()[0]));
                return list;
            }
            // Any class is filled here, while Unity reads a nested class only when it is marked
            // [Serializable].
            var obj = New(t);
            Fill(obj, e);
            return obj;
        }

        // Serialized fields left null get "", an empty array or list, or a new serializable object.
        internal static void Defaults(object obj, int depth)
        {
            foreach (var f in Fields(obj.GetType()))
            {
                var t = f.FieldType;
                if (f.GetValue(obj) != null) continue;
                if (t == typeof(string)) f.SetValue(obj, "");
                else if (t.IsArray) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                else if (typeof(IList).IsAssignableFrom(t)) f.SetValue(obj, Activator.CreateInstance(t));
                else if (t.IsDefined(typeof(SerializableAttribute), false) && depth < 7 && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t))
                {
                    var value = New(t);
                    Defaults(value, depth + 1);
                    f.SetValue(obj, value);
                }
            }
        }
    }
}
