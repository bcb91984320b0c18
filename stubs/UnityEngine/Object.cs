// Stand-in for the Unity engine (not the engine): objects, the null rule, Instantiate and Destroy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine's object base. Every Object gets an id and joins a live list until it is
    /// destroyed, and the overloaded == and bool conversion treat a destroyed object as null.
    /// Destroy defers DestroyImmediate through EngineLoop. Instantiate hands GameObjects,
    /// components and assets to Cloner, which first rebuilds the hierarchy while mapping each
    /// original object to its copy, then copies fields through that map so that references inside
    /// the copy point into the copy.
    /// </summary>
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public partial class Object
    {
        static int nextId = 1;
        internal static readonly List<Object> live = new List<Object>();
        readonly int id;
        internal bool destroyed;
        string objectName;

        public Object() { id = nextId++; lock (live) live.Add(this); }

        public string name { get => this is Component c && c.gameObjectInternal != null ? c.gameObjectInternal.name : objectName; set { if (this is Component c && c.gameObjectInternal != null) c.gameObjectInternal.name = value; else objectName = value; } }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;
        public override string ToString() => $"{name} ({GetType().Name})";
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);

        static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static implicit operator bool(Object o) => IsAlive(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = !IsAlive(a), bn = !IsAlive(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            if (t > 0f) { EngineLoop.Delay(t, () => DestroyImmediate(obj)); return; }
            EngineLoop.EndOfFrame(() => DestroyImmediate(obj));
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// The allowDestroyingAssets argument is ignored, so any live object is destroyed, asset or
        /// not, whereas Unity refuses to destroy an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsAlive(obj)) return;
            obj.OnDestroyInternal();
        }
        internal virtual void OnDestroyInternal() { destroyed = true; lock (live) live.Remove(this); }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // Marks the root of whatever hierarchy the target belongs to, whereas Unity honours
            // DontDestroyOnLoad only for root GameObjects or components on them and warns
            // otherwise.
            if (go != null) go.transform.root.gameObject.sceneIndex = -1;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var copy = Instantiate(original, parent, true);
            var t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return copy;
        }
        public static Object Instantiate(Object original) => Instantiate(original, null, false);
        public static Object Instantiate(Object original, Transform parent) => Instantiate(original, parent, false);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return Cloner.CloneGameObject(go, parent, instantiateInWorldSpace);
            if (original is Component c)
            {
                var cgo = Cloner.CloneGameObject(c.gameObject, parent, instantiateInWorldSpace);
                return cgo.GetComponents(c.GetType())[Array.IndexOf(c.gameObject.GetComponents(c.GetType()), c)];
            }
            var clone = Cloner.CloneAsset(original);
            clone.name = original.name + "(Clone)";
            return clone;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Find(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => Find(type, false);

        internal static Object[] Find(Type type, bool includeInactive)
        {
            Object[] all;
            lock (live) all = live.ToArray();
            return all.Where(o => type.IsInstanceOfType(o) && !o.destroyed && (o is Component c ? c.gameObjectInternal != null && (includeInactive || c.gameObject.activeInHierarchy) : o is GameObject g ? includeInactive || g.activeInHierarchy : true))
                      .Where(o => o is Component || o is GameObject).ToArray();
        }
        internal static Object[] FindAll(Type type)
        {
            lock (live) return live.Where(o => type.IsInstanceOfType(o) && !o.destroyed).ToArray();
        }
    }

    /// <summary>Copies objects as the engine's Instantiate does: serialised fields are copied, references inside the copied hierarchy are remapped.</summary>
    static class Cloner
    {
        public static GameObject CloneGameObject(GameObject original, Transform parent, bool worldStays)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            var wasActive = original.activeSelf;
            var root = Build(original, map, pairs, true);
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            root.name = original.name + "(Clone)";
            if (parent != null) root.transform.SetParent(parent, worldStays);
            root.sceneIndex = parent != null ? parent.gameObject.sceneIndex : SceneManagement.SceneManager.activeIndex;
            root.ActivateAll(wasActive);
            return root;
        }

        static GameObject Build(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs, bool isRoot)
        {
            var go = new GameObject(src.name, true);
            go.layer = src.layer; go.tag = src.tag;
            go.activeSelfInternal = src.activeSelf;
            map[src] = go;
            Transform t = go.transform;
            t.localPosition = src.transform.localPosition; t.localRotation = src.transform.localRotation; t.localScale = src.transform.localScale;
            map[src.transform] = t;
            foreach (var c in src.GetComponents<Component>())
            {
                if (c is Transform) continue;
                var nc = go.AddComponentSilently(c.GetType());
                if (c is Behaviour b) ((Behaviour)nc).enabledInternal = b.enabledInternal;
                map[c] = nc;
                pairs.Add((c, nc));
            }
            if (src.transform.GetType() != typeof(Transform)) { t = go.ReplaceTransform(src.transform.GetType()); map[src.transform] = t; pairs.Add((src.transform, t)); }
            foreach (Transform child in src.transform)
            {
                var cg = Build(child.gameObject, map, pairs, false);
                cg.transform.SetParentSilently(t);
            }
            return go;
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (; t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly || f.DeclaringType.Assembly != typeof(Object).Assembly) yield return f;
        }

        public static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(from.GetType()))
            {
                // Only fields declared in the engine assembly are filtered by visibility here.
                // Every field a project type declares is copied, including private, readonly and
                // [NonSerialized] ones, whereas Unity's Instantiate copies only serialised fields.
                if (f.DeclaringType.Assembly == typeof(Object).Assembly && !f.IsDefined(typeof(SerializeField), false) && !f.IsPublic) continue;
                var v = f.GetValue(from);
                f.SetValue(to, Remap(v, map));
            }
        }

        /// <summary>Object references are remapped into the copy; arrays, lists and the project's [Serializable] class values are copied
        /// (their serialised fields, to depth 10, with their serialisation callbacks) so the copy shares no serialised data with the original, as in the engine.</summary>
        static object Remap(object v, Dictionary<Object, Object> map, int depth = 0)
        {
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v == null || v is string || depth > 10) return v;
            var t = v.GetType();
            if (v is Array arr && arr.Rank == 1)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(Remap(arr.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (v is System.Collections.IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (System.Collections.IList)Activator.CreateInstance(t);
                foreach (var x in list) copy.Add(Remap(x, map, depth + 1));
                return copy;
            }
            // Values of classes without [Serializable] are returned as they are, so the original
            // and the copy share one instance. Unity does not serialise such fields, so its copy
            // gets no reference to the original's instance.
            if (t.IsValueType || (t.Attributes & TypeAttributes.Serializable) == 0 || t.Assembly == typeof(object).Assembly || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return v;
            (v as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            var clone = Activator.CreateInstance(t, true);
            for (var bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                foreach (var f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                        f.SetValue(clone, Remap(f.GetValue(v), map, depth + 1));
            (clone as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return clone;
        }

        public static Object CloneAsset(Object original)
        {
            var clone = (Object)Activator.CreateInstance(original.GetType(), true);
            var map = new Dictionary<Object, Object>();
            foreach (var f in Fields(original.GetType())) f.SetValue(clone, Remap(f.GetValue(original), map));
            return clone;
        }
    }
}
