// Stand-in for the Unity engine: JsonUtility by the engine's rules (public and [SerializeField] fields of [Serializable] types,
// no properties, engine object references left out), written with System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var node = WriteObject(obj, 0);
            return node.ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var obj = Activator.CreateInstance(type, true);
            ReadObject(JsonNode.Parse(json) as JsonObject, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            ReadObject(JsonNode.Parse(json) as JsonObject, objectToOverwrite);
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            var chain = new List<Type>();
            for (; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            foreach (var c in chain)
                foreach (var f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serialisable(f.FieldType))
                        yield return f;
        }

        static bool IsList(Type t) => t.IsArray ? t.GetArrayRank() == 1 : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static Type Element(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];

        static bool Serialisable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (IsList(t)) { var e = Element(t); return !IsList(e) && Serialisable(e); }
            if (t.IsGenericType && !t.IsValueType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return false;
            if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return true;
            return (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract && !t.IsInterface;
        }

        /// <summary>As the engine does, nesting stops at depth 10 (so a class holding its own type does not loop).</summary>
        static JsonObject WriteObject(object obj, int depth)
        {
            var o = new JsonObject();
            if (depth > 10) return o;
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            foreach (var f in Fields(obj.GetType()))
            {
                if (typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                o[f.Name] = WriteValue(f.GetValue(obj), f.FieldType, depth);
            }
            return o;
        }

        static JsonNode WriteValue(object v, Type t, int depth)
        {
            if (t == typeof(string)) return JsonValue.Create((string)v ?? "");
            if (t == typeof(bool)) return JsonValue.Create((bool)v);
            if (t.IsEnum) return JsonValue.Create(Convert.ToInt64(v));
            if (t == typeof(float)) return JsonValue.Create((float)v);
            if (t == typeof(double)) return JsonValue.Create((double)v);
            if (t == typeof(char)) return JsonValue.Create((int)(char)v);
            if (t.IsPrimitive) return t == typeof(ulong) ? JsonValue.Create((ulong)v) : JsonValue.Create(Convert.ToInt64(v));
            if (IsList(t))
            {
                var a = new JsonArray();
                var et = Element(t);
                if (v != null && !typeof(Object).IsAssignableFrom(et)) foreach (var x in (IEnumerable)v) a.Add(WriteValue(x, et, depth));
                return a;
            }
            return WriteObject(v ?? Activator.CreateInstance(t, true), depth + 1);
        }

        static void ReadObject(JsonObject o, object obj)
        {
            if (o == null) return;
            foreach (var f in Fields(obj.GetType()))
            {
                if (typeof(Object).IsAssignableFrom(f.FieldType) || !o.TryGetPropertyValue(f.Name, out var node) || node == null) continue;
                var current = f.GetValue(obj);
                f.SetValue(obj, ReadValue(node, f.FieldType, current));
            }
            (obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static object ReadValue(JsonNode node, Type t, object current)
        {
            if (t == typeof(string)) return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
            if (t == typeof(bool)) return node.GetValueKind() == JsonValueKind.True || node.GetValueKind() == JsonValueKind.Number && node.GetValue<double>() != 0;
            if (t.IsEnum) return Enum.ToObject(t, (long)node.GetValue<double>());
            if (t == typeof(char)) return (char)node.GetValue<double>();
            if (t.IsPrimitive) return Convert.ChangeType(node.GetValue<double>(), t);
            if (IsList(t))
            {
                var et = Element(t);
                var items = new List<object>();
                if (node is JsonArray a) foreach (var x in a) items.Add(x == null || typeof(Object).IsAssignableFrom(et) ? null : ReadValue(x, et, null));
                if (t.IsArray) { var arr = Array.CreateInstance(et, items.Count); for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i); return arr; }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var x in items) list.Add(x);
                return list;
            }
            var obj = t.IsValueType ? current : Activator.CreateInstance(t, true);
            obj ??= Activator.CreateInstance(t, true);
            ReadObject(node as JsonObject, obj);
            return obj;
        }
    }
}
