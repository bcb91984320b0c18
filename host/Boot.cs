// The start: does the engine's part and no more. Runs the [RuntimeInitializeOnLoadMethod] methods in the engine's order,
// makes the first scene's objects in code (and the assets the start-up methods load), runs frames and prints the log.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Boot
    {
        /// <summary>The assembly of the game (src/).</summary>
        public static Assembly Game => typeof(GameEvent).Assembly;

        /// <summary>Runs every [RuntimeInitializeOnLoadMethod] method of the game of the given kind, as the engine does.</summary>
        public static void RunInitializers(RuntimeInitializeLoadType kind)
        {
            var methods = Game.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is RuntimeInitializeOnLoadMethodAttribute a && a.loadType == kind && !m.ContainsGenericParameters);
            foreach (var m in methods)
            {
                try { m.Invoke(null, null); }
                catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            }
        }

        /// <summary>Starts the game as the engine would: the start-up methods, then the first scene, then the methods that run after it.</summary>
        public static void Start(string firstScene)
        {
            RunInitializers(RuntimeInitializeLoadType.SubsystemRegistration);
            RunInitializers(RuntimeInitializeLoadType.AfterAssembliesLoaded);
            RunInitializers(RuntimeInitializeLoadType.BeforeSplashScreen);
            RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            SceneManager.LoadScene(firstScene);
            EngineLoop.RunFrame(0f);
            RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            int maxFrames = args.Length > 0 && int.TryParse(args[0], out var n) ? n : 3600;
            Scenes.AddAll();
            Scenes.AddAssets();
            Boot.Start(Scenes.First);
            var first = SceneManager.GetActiveScene();
            int frame = 0;
            while (frame < maxFrames && !Application.hasQuit && SceneManager.GetActiveScene() == first)
            {
                EngineLoop.RunFrame();
                frame++;
            }
            Debug.Log($"[host] {frame} frames run; active scene: '{SceneManager.GetActiveScene().name}'");
            Application.Quit();
            return 0;
        }
    }
}
