// Stand-in for the Unity engine: MonoBehaviour, its messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy) and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine's behaviour messages and coroutines. Lifecycle finds message methods by
    /// reflection, caching each lookup per type and name, and calls them. The awoken and
    /// enabledCalled flags keep Awake from running twice and keep OnEnable and OnDisable from
    /// repeating without a change in between. A Coroutine keeps a stack of nested enumerators,
    /// which EngineLoop steps per phase until the routine ends or is stopped.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enabledCalled, startPending;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<EngineLoop.Timer> invokes = new List<EngineLoop.Timer>();

        public bool useGUILayout { get; set; } = true;
        public bool runInEditMode { get; set; }
        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!isActiveAndEnabled && !(gameObject != null && gameObject.activeInHierarchy))
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            coroutines.Add(c);
            c.Step(EngineLoop.Phase.Immediate);
            return c;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Lifecycle.Find(GetType(), methodName);
            if (m == null) return null;
            var r = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            var c = StartCoroutine(r);
            if (c != null) c.methodName = methodName;
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in coroutines.ToArray()) if (c.root == routine) c.Stop(); }
        public void StopCoroutine(string methodName) { foreach (var c in coroutines.ToArray()) if (c.methodName == methodName) c.Stop(); }
        public void StopAllCoroutines() { foreach (var c in coroutines.ToArray()) c.Stop(); }

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            var m = Lifecycle.Find(GetType(), methodName);
            if (m == null) { Debug.LogError($"Trying to Invoke method: {GetType().Name}.{methodName} couldn't be called."); return; }
            EngineLoop.Timer timer = null;
            timer = EngineLoop.Delay(time, () =>
            {
                if (this == null) return;
                if (repeatRate <= 0) invokes.Remove(timer);
                m.Invoke(this, null);
            }, repeatRate, methodName, this);
            invokes.Add(timer);
        }
        public void CancelInvoke() { foreach (var t in invokes) t.cancelled = true; invokes.Clear(); }
        public void CancelInvoke(string methodName) { foreach (var t in invokes.Where(t => t.name == methodName).ToArray()) { t.cancelled = true; invokes.Remove(t); } }
        public bool IsInvoking() => invokes.Count > 0;
        public bool IsInvoking(string methodName) => invokes.Any(t => t.name == methodName);
    }

    /// <summary>Calls the engine's messages on components as the engine does.</summary>
    public static class Lifecycle
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

        internal static MethodInfo Find(Type type, string name)
        {
            lock (cache)
            {
                if (cache.TryGetValue((type, name), out var m)) return m;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                         .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition)
                         .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                cache[(type, name)] = m;
                return m;
            }
        }

        internal static object Call(MonoBehaviour mb, string name, object arg = null)
        {
            var m = Find(mb.GetType(), name);
            if (m == null) return null;
            try
            {
                var result = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (result is IEnumerator e && (name == "Start" || name == "OnApplicationQuit" || name == "OnBecameVisible")) mb.StartCoroutine(e);
                return result;
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, mb); return null; }
        }

        internal static void Activate(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                lock (behaviours) behaviours.Add(mb);
                Call(mb, "Awake");
                if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            }
            if (mb.enabled) Enable(mb);
        }

        internal static void Enable(MonoBehaviour mb)
        {
            if (mb.enabledCalled) return;
            mb.enabledCalled = true;
            if (!mb.started) mb.startPending = true;
            Call(mb, "OnEnable");
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.enabledCalled) return;
            mb.enabledCalled = false;
            Call(mb, "OnDisable");
        }

        internal static void Refresh(List<(GameObject go, bool wasActive)> before)
        {
            // Awake and OnEnable go top-down over the hierarchy that became active; OnDisable for the part that became inactive.
            foreach (var (go, wasActive) in before)
            {
                if (go.destroyed) continue;
                bool now = go.activeInHierarchy;
                if (now == wasActive) continue;
                foreach (var c in go.components.ToArray())
                {
                    if (c.destroyed) continue;
                    if (now) Activate(c);
                    else if (c is MonoBehaviour mb) { Disable(mb); mb.StopAllCoroutines(); }
                    if (!go.activeInHierarchy && now) break;
                }
            }
        }

        internal static void DestroyComponent(Component c, bool wasActive)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (wasActive) Disable(mb);
                mb.StopAllCoroutines();
                mb.CancelInvoke();
                if (mb.awoken) Call(mb, "OnDestroy");
                lock (behaviours) behaviours.Remove(mb);
            }
            c.gameObject?.RemoveComponent(c);
            c.MarkDestroyed();
        }

        internal static MonoBehaviour[] Snapshot() { lock (behaviours) return behaviours.ToArray(); }

        /// <summary>Sends a message (OnApplicationQuit, OnApplicationPause, ...) to every live behaviour.</summary>
        public static void Broadcast(string message, object arg = null)
        {
            foreach (var mb in Snapshot()) if (!mb.destroyed) Call(mb, message, arg);
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly IEnumerator root;
        internal string methodName;
        object waitingOn;
        float resumeAt;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; root = routine; stack.Push(routine); }

        internal void Stop() { done = true; owner.coroutines.Remove(this); }

        bool Ready(EngineLoop.Phase phase)
        {
            switch (waitingOn)
            {
                case null: return phase == EngineLoop.Phase.Update;
                case WaitForSeconds w: return phase == EngineLoop.Phase.Update && Time.time >= resumeAt;
                case WaitForSecondsRealtime w: return phase == EngineLoop.Phase.Update && Time.realtimeSinceStartup >= resumeAt;
                case WaitForEndOfFrame _: return phase == EngineLoop.Phase.EndOfFrame;
                // Resumes in the Update phase, as a plain null yield does, whereas Unity resumes a
                // coroutine that yields WaitForFixedUpdate after the next FixedUpdate.
                case WaitForFixedUpdate _: return phase == EngineLoop.Phase.Update;
                case Coroutine c: return c.done && phase == EngineLoop.Phase.Update;
                case CustomYieldInstruction cy: return phase == EngineLoop.Phase.Update && !cy.keepWaiting;
                case AsyncOperation op: return op.isDone && phase == EngineLoop.Phase.Update;
                default: return phase == EngineLoop.Phase.Update;
            }
        }

        internal void Step(EngineLoop.Phase phase)
        {
            if (done) return;
            if (phase != EngineLoop.Phase.Immediate && !Ready(phase)) return;
            waitingOn = null;
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, owner); Stop(); return; }
                if (done) return;
                if (!moved) { stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                waitingOn = y;
                if (y is WaitForSeconds ws) resumeAt = Time.time + ws.seconds;
                else if (y is WaitForSecondsRealtime wr) resumeAt = Time.realtimeSinceStartup + wr.waitTime;
                return;
            }
            Stop();
        }
    }

    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting { get { if (until < 0) until = Time.realtimeSinceStartup + waitTime; if (Time.realtimeSinceStartup < until) return true; until = -1; return false; } }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }
}
