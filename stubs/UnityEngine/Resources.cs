// Stand-in for the Unity engine: Resources, looking up the assets that host/ and tests register in code by path; TextAsset.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, List<Object>> assets = new Dictionary<string, List<Object>>();

        /// <summary>Makes <paramref name="asset"/> loadable under <paramref name="path"/> (as if it lay in a Resources folder).</summary>
        public static void Register(string path, Object asset)
        {
            if (!assets.TryGetValue(path, out var list)) assets[path] = list = new List<Object>();
            list.Add(asset);
        }
        /// <summary>Forgets every registered asset.</summary>
        public static void Clear() => assets.Clear();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type) =>
            assets.TryGetValue(path, out var list) ? list.FirstOrDefault(o => o != null && type.IsInstanceOfType(o)) : null;

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindAll(typeof(T)).Cast<T>().ToArray();
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        public string text => Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
        public override string ToString() => text;
    }
}
