// Stand-in for the Unity engine: immediate-mode GUI and gizmos without drawing: calls return their defaults (no button is ever pressed);
// the GUI's state (skin, matrix, control names and focus) and the current event keep their values. The engine loop calls OnGUI.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public class GUIContent
    {
        public string text { get; set; }
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyle { }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle box { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        static GUISkin s_Skin, s_BuiltinSkin;
        /// <summary>Null stands for the built-in skin, as in the engine; the engine loop sets it back before each OnGUI.</summary>
        public static GUISkin skin
        {
            get => s_Skin != null ? s_Skin : s_BuiltinSkin != null ? s_BuiltinSkin : (s_BuiltinSkin = ScriptableObject.CreateInstance<GUISkin>());
            set => s_Skin = value;
        }
        /// <summary>The transform of what is drawn; the engine loop sets it back to identity before each OnGUI.</summary>
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        /// <summary>The name given to the next control, and the name of the control with keyboard focus.</summary>
        internal static string nextControlName, focusedControlName;
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
        public static void SetNextControlName(string name) => nextControlName = name;
        public static void FocusControl(string name) => focusedControlName = name;
    }

    public sealed class GUILayoutOption { }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static bool RepeatButton(string text, params GUILayoutOption[] options) => false;
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => value;
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
    }

    public static class GUILayoutUtility
    {
        public static Rect GetLastRect() => new Rect(0, 0, 1, 1);
        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => new Rect(0, 0, 1, 1);
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8 }

    public class Event
    {
        public static Event current { get; set; } = new Event();
        public EventType type { get; set; } = EventType.Layout;
        public Vector2 mousePosition { get; set; }
    }
}
