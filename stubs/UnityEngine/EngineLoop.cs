// Stand-in for the Unity engine: the player loop, stepped one frame at a time by host/ and tests.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace UnityEngine
{
    /// <summary>The engine's frame loop. <see cref="RunFrame"/> runs one frame: Start, Update, coroutines, LateUpdate, OnGUI, end of frame.</summary>
    public static class EngineLoop
    {
        public enum Phase { Immediate, Update, EndOfFrame }

        internal sealed class Timer
        {
            public float due, repeat;
            public bool cancelled, realtime;
            public Action action;
            public string name;
            public Object owner;
        }

        static readonly List<Timer> timers = new List<Timer>();
        static readonly List<Action> endOfFrame = new List<Action>();
        internal static readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>Actions run once at the start of each frame (the stand-ins of tween and animation libraries hook in here).</summary>
        public static event Action BeforeUpdate;
        /// <summary>Actions run once after LateUpdate.</summary>
        public static event Action AfterLateUpdate;

        internal static Timer Delay(float seconds, Action action, float repeat = -1f, string name = null, Object owner = null)
        {
            var t = new Timer { due = Time.time + Math.Max(0f, seconds), action = action, repeat = repeat, name = name, owner = owner };
            lock (timers) timers.Add(t);
            return t;
        }

        internal static void EndOfFrame(Action action) { lock (endOfFrame) endOfFrame.Add(action); }

        /// <summary>Runs one frame of <paramref name="deltaTime"/> unscaled seconds.</summary>
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            BeforeUpdate?.Invoke();

            var all = Lifecycle.Snapshot();
            foreach (var mb in all)
                if (mb.startPending && !mb.destroyed && mb.isActiveAndEnabled) { mb.startPending = false; mb.started = true; Lifecycle.Call(mb, "Start"); }

            foreach (var mb in all)
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Lifecycle.Call(mb, "Update");

            RunTimers();

            foreach (var mb in all)
                if (!mb.destroyed)
                    foreach (var c in mb.coroutines.ToArray()) c.Step(Phase.Update);

            foreach (var mb in all)
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Lifecycle.Call(mb, "LateUpdate");
            AfterLateUpdate?.Invoke();

            // OnGUI: a Layout pass then a Repaint pass, each on a fresh GUI state, the mouse in GUI space (y down).
            foreach (var mb in all)
                if (Lifecycle.Find(mb.GetType(), "OnGUI") != null)
                    foreach (var type in new[] { EventType.Layout, EventType.Repaint })
                        if (mb.started && !mb.destroyed && mb.isActiveAndEnabled)
                        {
                            var mouse = InputSystem.Mouse.current?.position.ReadValue() ?? Vector2.zero;
                            Event.current = new Event { type = type, mousePosition = new Vector2(mouse.x, Screen.height - mouse.y) };
                            GUI.skin = null;
                            GUI.matrix = Matrix4x4.identity;
                            Lifecycle.Call(mb, "OnGUI");
                        }

            foreach (var mb in Lifecycle.Snapshot())
                if (!mb.destroyed)
                    foreach (var c in mb.coroutines.ToArray()) c.Step(Phase.EndOfFrame);

            Action[] pending;
            lock (endOfFrame) { pending = endOfFrame.ToArray(); endOfFrame.Clear(); }
            foreach (var a in pending) a();
        }

        /// <summary>Runs frames until <paramref name="done"/> holds or <paramref name="maxFrames"/> have run; true when it held.</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames = 10000, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                RunFrame(deltaTime);
            }
            return done();
        }

        /// <summary>Runs frames for <paramref name="seconds"/> of game time.</summary>
        public static void RunSeconds(float seconds, float deltaTime = 1f / 60f)
        {
            int frames = (int)Math.Ceiling(seconds / deltaTime);
            for (int i = 0; i < frames; i++) RunFrame(deltaTime);
        }

        static void RunTimers()
        {
            Timer[] due;
            lock (timers) due = timers.Where(t => !t.cancelled && Time.time >= t.due).ToArray();
            foreach (var t in due)
            {
                if (t.cancelled) continue;
                if (t.repeat > 0) t.due += t.repeat; else lock (timers) timers.Remove(t);
                if (t.owner is MonoBehaviour mb && (mb == null || !mb.isActiveAndEnabled) && !(mb != null && mb.gameObject.activeInHierarchy)) continue;
                try { t.action(); } catch (Exception ex) { Debug.LogException(ex); }
            }
            lock (timers) timers.RemoveAll(t => t.cancelled);
        }

        /// <summary>Destroys every object and asset, forgets the registered resources and clears the clock: a fresh engine, for tests.</summary>
        public static void Reset()
        {
            foreach (var go in Object.FindAll(typeof(GameObject)).Cast<GameObject>().Where(g => g.transform.parent == null).ToArray())
                Object.DestroyImmediate(go);
            foreach (var asset in Object.FindAll(typeof(Object))) Object.DestroyImmediate(asset);
            Resources.Clear();
            lock (timers) timers.Clear();
            lock (endOfFrame) endOfFrame.Clear();
            Time.Reset();
        }
    }

    public static class Time
    {
        static float timeInternal, unscaledInternal, realtimeOffset;
        public static float time => timeInternal;
        public static float deltaTime { get; private set; }
        public static float unscaledTime => unscaledInternal;
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => timeInternal;
        public static float fixedUnscaledTime => unscaledInternal;
        public static float smoothDeltaTime => deltaTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeSinceLevelLoad => timeInternal - levelLoadTime;
        internal static float levelLoadTime;
        public static double timeAsDouble => timeInternal;
        public static double unscaledTimeAsDouble => unscaledInternal;
        /// <summary>Real time in the engine's sense: it advances with the frames that have run, so a test's frames stand for real seconds.</summary>
        public static float realtimeSinceStartup => unscaledInternal + realtimeOffset;
        public static double realtimeSinceStartupAsDouble => realtimeSinceStartup;
        public static bool inFixedTimeStep => false;
        public static float captureDeltaTime { get; set; }

        internal static void Advance(float unscaledDelta)
        {
            frameCount++;
            unscaledDeltaTime = unscaledDelta;
            unscaledInternal += unscaledDelta;
            deltaTime = Math.Min(unscaledDelta, maximumDeltaTime) * timeScale;
            timeInternal += deltaTime;
        }

        internal static void Reset()
        {
            realtimeOffset += unscaledInternal;
            timeInternal = unscaledInternal = 0; deltaTime = unscaledDeltaTime = 0; frameCount = 0; timeScale = 1f; levelLoadTime = 0;
        }
    }
}
