// Stand-in for the Unity engine: ScriptableObject assets.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        bool awoken;
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var t in asm.GetTypes())
                    if (t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
            return null;
        }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            so.Load();
            return so;
        }
        /// <summary>What the engine does when the asset loads: Awake, then OnEnable. For assets made in code by host/ and tests after their fields are set, call it again with <see cref="Reload"/>.</summary>
        internal void Load()
        {
            if (!awoken) { awoken = true; Invoke("Awake"); }
            Invoke("OnEnable");
        }
        /// <summary>Runs OnDisable then OnEnable, as the engine does when an asset is reloaded.</summary>
        public void Reload() { Invoke("OnDisable"); Invoke("OnEnable"); }
        void Invoke(string message)
        {
            for (var t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var m = t.GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(this, null); } catch (System.Reflection.TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, this); }
                return;
            }
        }
        internal override void OnDestroyInternal() { Invoke("OnDisable"); Invoke("OnDestroy"); base.OnDestroyInternal(); }
        public void SetDirty() { }
    }
}
