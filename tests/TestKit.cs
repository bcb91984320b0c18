// Shared test setup: assets and scene objects made in code as the engine loads them (serialized fields set before Awake).
using System.Linq;
using System.Reflection;
using UnityEngine;

static class TestKit
{
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>A fresh engine with the managers' assets and their start-up methods run, as the host starts the game.</summary>
    public static void Started()
    {
        EngineLoop.Reset();
        Host.Scenes.AddAssets();
        foreach (var kind in new[] { RuntimeInitializeLoadType.AfterAssembliesLoaded, RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad })
            Host.Boot.RunInitializers(kind);
        Host.Boot.RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
    }

    /// <summary>An asset of type <typeparamref name="T"/> with its fields set, then Awake and OnEnable; registered with Resources under <paramref name="path"/> when given.</summary>
    public static T Asset<T>(string path = null, params (string field, object value)[] fields) where T : ScriptableObject =>
        (T)Host.Scenes.Asset(path, typeof(T), fields);

    /// <summary>A location, saved under <paramref name="saveID"/> when given, with one visit that is unlocked and has the other fields given.</summary>
    public static MapLocation Location(string saveID, params (string field, object value)[] visitFields)
    {
        var visit = System.Activator.CreateInstance(typeof(MapLocation).GetNestedType("Visit", BindingFlags.NonPublic), true);
        Host.Scenes.Loaded(visit);
        Set(visit, "Unlocked", TechniqueKit.Bool(true));
        foreach (var (field, value) in visitFields) Set(visit, field, value);
        var visits = System.Array.CreateInstance(visit.GetType(), 1);
        visits.SetValue(visit, 0);
        return saveID == null ? Asset<MapLocation>(null, ("m_Visits", visits)) : Asset<MapLocation>(null, ("m_SaveID", saveID), ("m_Visits", visits));
    }

    /// <summary>A scene object with a <typeparamref name="T"/> whose fields are set before it wakes, as loading a scene does.</summary>
    public static T Make<T>(string name, params (string field, object value)[] fields) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var c = go.AddComponent<T>();
        foreach (var (field, value) in fields) Host.Scenes.Set(c, field, value);
        go.SetActive(true);
        return c;
    }

    /// <summary>What the engine's loading leaves in every component of <paramref name="go"/> (see Host.Scenes.Loaded).</summary>
    public static GameObject Loaded(GameObject go)
    {
        foreach (var c in go.GetComponents<Component>()) Host.Scenes.Loaded(c);
        return go;
    }

    /// <summary>Adds each error and exception logged from now on to <paramref name="errors"/>; returns the listener, for the test to remove.</summary>
    public static Application.LogCallback CollectErrors(System.Collections.Generic.List<string> errors)
    {
        Application.LogCallback log = (text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text); };
        Application.logMessageReceived += log;
        return log;
    }

    public static void Set(object target, string field, object value) => Host.Scenes.Set(target, field, value);

    public static T Get<T>(object target, string field)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
            if (t.GetField(field, Any) is FieldInfo f) return (T)f.GetValue(f.IsStatic ? null : target);
        throw new System.MissingFieldException(target.GetType().Name, field);
    }

    /// <summary>Calls a method the engine or an event would call (messages, handlers), by name.</summary>
    public static object Call(object target, string method, params object[] args)
    {
        var type = target as System.Type ?? target.GetType();
        for (var t = type; t != null; t = t.BaseType)
        {
            var m = t.GetMethods(Any).FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
            if (m != null) return m.Invoke(m.IsStatic ? null : target, args);
        }
        throw new System.MissingMethodException(type.Name, method);
    }
}
