// Stand-in for the Unity Input System: utilities (read-only arrays, display-string attribute, vector comparer, "name(param=value)" lists).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine.InputSystem.Utilities
{
    /// <summary>A read-only view of a list.</summary>
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly IList<TValue> m_Array;
        public ReadOnlyArray(IList<TValue> array) { m_Array = array; }
        public int Count => m_Array?.Count ?? 0;
        public TValue this[int index] => m_Array[index];
        public IEnumerator<TValue> GetEnumerator() { for (int i = 0; i < Count; i++) yield return m_Array[i]; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>How a composite's bindings are shown, e.g. "{up}/{down}".</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisplayStringFormatAttribute : Attribute
    {
        public string formatString { get; set; }
        public DisplayStringFormatAttribute(string formatString) { this.formatString = formatString; }
    }

    /// <summary>Orders vectors by length.</summary>
    public struct Vector2MagnitudeComparer : IComparer<Vector2>
    {
        public int Compare(Vector2 x, Vector2 y) => x.sqrMagnitude.CompareTo(y.sqrMagnitude);
    }

    /// <summary>Parses "name(a=1,b=true)" as written in bindings' interactions, processors and composites, and sets such parameters on objects.</summary>
    internal struct NameAndParameters
    {
        public string name;
        public Dictionary<string, string> parameters;

        public static List<NameAndParameters> ParseMany(string text)
        {
            var list = new List<NameAndParameters>();
            if (string.IsNullOrWhiteSpace(text)) return list;
            int depth = 0, start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                char c = i < text.Length ? text[i] : ';';
                if (c == '(') depth++;
                else if (c == ')') depth--;
                else if ((c == ';' || c == ',') && depth == 0)
                {
                    var part = text.Substring(start, i - start).Trim();
                    if (part.Length > 0) list.Add(Parse(part));
                    start = i + 1;
                }
            }
            return list;
        }

        public static NameAndParameters Parse(string text)
        {
            var result = new NameAndParameters { parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) };
            int open = text.IndexOf('(');
            result.name = (open < 0 ? text : text.Substring(0, open)).Trim();
            if (open >= 0)
                foreach (var pair in text.Substring(open + 1).TrimEnd(')').Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    var kv = pair.Split('=');
                    result.parameters[kv[0].Trim()] = kv.Length > 1 ? kv[1].Trim() : "true";
                }
            return result;
        }

        /// <summary>Writes the parameters into the public fields of the same names.</summary>
        public void ApplyTo(object target)
        {
            foreach (var kv in parameters)
            {
                var field = target.GetType().GetField(kv.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (field == null) throw new ArgumentException($"'{name}' has no parameter '{kv.Key}'");
                var t = field.FieldType;
                object value = t.IsEnum ? (int.TryParse(kv.Value, out var n) ? Enum.ToObject(t, n) : Enum.Parse(t, kv.Value, true))
                    : t == typeof(bool) ? (object)(kv.Value == "1" || kv.Value.Equals("true", StringComparison.OrdinalIgnoreCase))
                    : Convert.ChangeType(kv.Value, t, CultureInfo.InvariantCulture);
                field.SetValue(target, value);
            }
        }
    }
}
