// Stand-in for the Unity engine: the log, Application and the assertion helpers.
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        /// <summary>Where the log is written; host/ keeps the console, tests may set it to TextWriter.Null.</summary>
        public static TextWriter Output = Console.Out;
        /// <summary>
        /// Fixed at true in this stub; in Unity it is true only in the editor or in a development
        /// build.
        /// </summary>
        public static bool isDebugBuild => true;
        public static bool developerConsoleVisible { get; set; }

        /// <summary>
        /// The context object is ignored in this stub, while Unity uses it to link the message to
        /// that object in the editor's Console.
        /// </summary>
        static void Write(LogType type, object message, Object context = null, string stack = "")
        {
            var text = message?.ToString() ?? "Null";
            lock (Output) Output.WriteLine(type == LogType.Log ? text : $"[{type}] {text}");
            Application.Raise(text, stack, type);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message, context);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args), context);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), context);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args), context);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", context, exception.StackTrace ?? "");
        public static void LogAssertion(object message) => Write(LogType.Assert, message);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) Write(LogType.Assert, message, context); }
        public static void Assert(bool condition, Object context) { if (!condition) Write(LogType.Assert, "Assertion failed", context); }
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) Write(LogType.Assert, string.Format(format, args)); }
        public static void Break() { }
        /// <summary>
        /// The four draw methods do nothing in this stub; Unity shows these lines in the Scene
        /// view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32, GameCoreXboxSeries = 36, GameCoreXboxOne = 37, PS5 = 38 }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;

        internal static void Raise(string text, string stack, LogType type)
        {
            logMessageReceived?.Invoke(text, stack, type);
            logMessageReceivedThreaded?.Invoke(text, stack, type);
        }

        static string dataFolder;
        /// <summary>A folder of this machine: $GAME_DATA_PATH, else the temp folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataFolder == null)
                {
                    dataFolder = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                    if (string.IsNullOrEmpty(dataFolder)) dataFolder = Path.Combine(Path.GetTempPath(), "game-data");
                }
                Directory.CreateDirectory(dataFolder);
                return dataFolder;
            }
            set => dataFolder = value;
        }
        public static string dataPath => AppContext.BaseDirectory;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string temporaryCachePath => Path.GetTempPath();
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isPlaying { get; set; } = true;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static bool isConsolePlatform => platform == RuntimePlatform.PS4 || platform == RuntimePlatform.PS5 || platform == RuntimePlatform.Switch || platform == RuntimePlatform.XboxOne;
        public static bool isFocused { get; set; } = true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string version { get; set; } = "0.0.0";
        public static string productName { get; set; } = "Game";
        public static string companyName { get; set; } = "";
        public static string identifier { get; set; } = "";
        public static string unityVersion => "stand-in";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        /// <summary>
        /// Always NotReachable in this stub, whereas Unity reports the device's actual network
        /// state.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.NotReachable;
        /// <summary>True once Quit has been called.</summary>
        public static bool hasQuit { get; private set; }
        public static void Quit() => Quit(0);
        /// <summary>
        /// Here quitting ends no process and ignores exitCode: it only runs the handlers and sets
        /// hasQuit, while a Unity player closes and passes exitCode to the system.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null) foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return;
            Lifecycle.Broadcast("OnApplicationQuit");
            quitting?.Invoke();
            hasQuit = true;
        }
        /// <summary>
        /// Only logs the URL in this stub; Unity opens it with the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log($"OpenURL: {url}");
        internal static void RaiseFocus(bool focus) { isFocused = focus; focusChanged?.Invoke(focus); }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception { public AssertionException(string message, string userMessage) : base(userMessage ?? message) { } }
    public static class Assert
    {
        /// <summary>
        /// True by default in this stub, so a failed assertion throws; in Unity it defaults to
        /// false and failures are logged instead.
        /// </summary>
        public static bool raiseExceptions = true;
        static void Fail(string message, string user)
        {
            if (raiseExceptions) throw new AssertionException(message, user);
            Debug.LogAssertion(user ?? message);
        }
        public static void IsTrue(bool condition, string message = null) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition, string message = null) { if (condition) Fail("Value was True", message); }
        public static void IsNull<T>(T value, string message = null) where T : class { if (!(value == null || value is Object o && o == null)) Fail("Value was not Null", message); }
        public static void IsNotNull<T>(T value, string message = null) where T : class { if (value == null || value is Object o && o == null) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual, string message = null) { if (!Equals(expected, actual)) Fail($"Values are not equal. Expected: {expected} == {actual}", message); }
        public static void AreNotEqual<T>(T expected, T actual, string message = null) { if (Equals(expected, actual)) Fail($"Values are equal. Expected: {expected} != {actual}", message); }
        public static void AreApproximatelyEqual(float expected, float actual, string message = null) { if (!Mathf.Approximately(expected, actual)) Fail($"Values are not close enough. {expected} {actual}", message); }
    }
}
