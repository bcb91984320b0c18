// Stand-in for the Unity engine: the screen, cursor, old touch input and quality settings, as values the host sets.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;
        /// <summary>The whole screen unless the host sets a smaller area.</summary>
        public static Rect safeArea { get => safeAreaSet ?? new Rect(0, 0, width, height); set => safeAreaSet = value; }
        static Rect? safeAreaSet;
        public static bool fullScreen { get; set; } = true;
        /// <summary>The sizes the display offers, smallest first; the host may set others.</summary>
        public static Resolution[] resolutions { get; set; } = { new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 } };
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
    }

    public struct Resolution { public int width; public int height; }

    public enum CursorMode { Auto, ForceSoftware }
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class Input
    {
        /// <summary>Touches held down this frame; the host sets it.</summary>
        public static int touchCount { get; set; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
