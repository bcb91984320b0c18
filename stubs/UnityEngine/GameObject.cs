// Stand-in for the Unity engine: game objects with their components and activation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfInternal = true;
        internal int sceneIndex;
        Transform transformInternal;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false) { foreach (var t in components) AddComponent(t); }
        internal GameObject(string name, bool building)
        {
            base.name = name;
            sceneIndex = SceneManagement.SceneManager.activeIndex;
            transformInternal = new Transform();
            Attach(transformInternal);
        }

        void Attach(Component c) { c.gameObjectInternal = this; components.Add(c); }

        internal Transform ReplaceTransform(Type type)
        {
            var old = transformInternal;
            var t = (Transform)Activator.CreateInstance(type);
            t.gameObjectInternal = this;
            components[components.IndexOf(old)] = t;
            t.TakeOver(old);
            transformInternal = t;
            lock (live) live.Remove(old);
            old.destroyed = true;
            return t;
        }

        public Transform transform => transformInternal;
        public GameObject gameObject => this;
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, while Unity throws when the tag is not one
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string t) => tag == t;
        public SceneManagement.Scene scene => new SceneManagement.Scene(sceneIndex);
        public bool activeSelf => activeSelfInternal;
        public bool activeInHierarchy => !destroyed && activeSelfInternal && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool isStatic { get; set; }

        public void SetActive(bool value)
        {
            if (activeSelfInternal == value) return;
            var before = Snapshot();
            activeSelfInternal = value;
            Lifecycle.Refresh(before);
        }

        internal List<(GameObject go, bool wasActive)> Snapshot() => transform.SelfAndDescendants().Select(t => (t.gameObject, t.gameObject.activeInHierarchy)).ToList();

        internal void ActivateAll(bool active)
        {
            var before = transform.SelfAndDescendants().Select(t => (t.gameObject, false)).ToList();
            activeSelfInternal = active;
            Lifecycle.Refresh(before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (transformInternal.GetType() == type) return transformInternal;
                return ReplaceTransform(type);
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = AddComponentSilently(type);
            if (activeInHierarchy) Lifecycle.Activate(c);
            return c;
        }

        internal Component AddComponentSilently(Type type)
        {
            if (type.IsAbstract) throw new ArgumentException($"Cannot add component of abstract type {type.Name}");
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            return c;
        }

        internal void RemoveComponent(Component c) => components.Remove(c);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public Component GetComponent(string type) => components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && !(component is Object o && o == null); }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public void GetComponentsInChildren<T>(List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>()); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
            transform.SelfAndDescendants().Where(t => includeInactive || t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.GetComponents(type)).ToArray();
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInParent(Type type) => GetComponentsInParent(type, false).FirstOrDefault();
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents(type));
            return list.ToArray();
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        /// <summary>
        /// The options argument is ignored in this stub. With RequireReceiver, Unity logs an error
        /// when no component has the named method; here a message with no receiver passes silently.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var c in components.OfType<MonoBehaviour>().ToArray()) Lifecycle.Call(c, methodName, value);
        }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var t in transform.SelfAndDescendants()) t.gameObject.SendMessage(methodName, value, options);
        }

        /// <summary>
        /// Only an exact match on an object's own name is found in this stub. Unity also accepts a
        /// path such as "Parent/Child" and walks the hierarchy along it; a name containing '/'
        /// never matches here.
        /// </summary>
        public static GameObject Find(string name) => FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
        public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        /// <summary>
        /// In this stub a tag that is not defined simply matches no object and gives an empty
        /// array. Unity throws a UnityException for an undefined tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.tag == tag).ToArray();
        /// <summary>
        /// This stub only creates an empty object named after the primitive, such as "Cube". Unity
        /// also adds a mesh filter, a renderer and a collider for the shape, so GetComponent for
        /// any of these finds nothing here.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type) => new GameObject(type.ToString());

        /// <summary>As the engine destroys a hierarchy: OnDisable for all of it first, then OnDestroy, each parent before its children, components in their order.</summary>
        internal override void OnDestroyInternal()
        {
            var hierarchy = transform.SelfAndDescendants().Select(t => t.gameObject).ToArray();
            foreach (var go in hierarchy)
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray()) Lifecycle.Disable(mb);
            foreach (var go in hierarchy) go.DestroyOwn();
        }

        void DestroyOwn()
        {
            foreach (var c in components.ToArray()) Lifecycle.DestroyComponent(c, false);
            if (transform.parent != null) transform.SetParentSilently(null);
            base.OnDestroyInternal();
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Component : Object
    {
        internal GameObject gameObjectInternal;
        internal void MarkDestroyed() { destroyed = true; lock (live) live.Remove(this); }
        public GameObject gameObject => gameObjectInternal;
        public Transform transform => gameObjectInternal?.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string t) => gameObject.tag == t;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public Component GetComponent(string type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public Component[] GetComponents(Type type) => gameObject.GetComponents(type);
        public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type) => gameObject.GetComponentInChildren(type);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => gameObject.GetComponentsInChildren(results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInChildren(includeInactive, results);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => gameObject.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => gameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type type) => gameObject.GetComponentInParent(type);
        public T[] GetComponentsInParent<T>() => gameObject.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => gameObject.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.BroadcastMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        internal bool enabledInternal = true;
        public bool enabled
        {
            get => enabledInternal;
            set
            {
                if (enabledInternal == value) return;
                enabledInternal = value;
                if (gameObject != null && gameObject.activeInHierarchy && this is MonoBehaviour mb)
                {
                    if (value) Lifecycle.Enable(mb); else Lifecycle.Disable(mb);
                }
            }
        }
        public bool isActiveAndEnabled => enabledInternal && gameObject != null && gameObject.activeInHierarchy;
    }
}
