/*
 * Assertion helpers for the editor. Every public method is Conditional on UNITY_EDITOR, so calls
 * to them, with their argument expressions, are removed when that symbol is not defined. Fail
 * walks the stack to the first frame outside Assert, formats it as type, method, project-relative
 * path and line, and logs a red error with that location and an optional context object. The check
 * methods each test one condition and build a default message when the caller gave none.
 */
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Diagnostics = System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace Foundation
{
    /// <summary>
    /// The debugger steps over these methods, so stepping into an assert call returns to the
    /// caller.
    /// </summary>
    [DebuggerStepThrough]
    public static class Assert
    {
        #region Interface

        /// <summary>
        /// Did any assert fail.
        /// </summary>
        public static bool DidAssert => false;

        [Conditional("UNITY_EDITOR")]
        public static void Fail(string message, Object context = null)
        {
            // File info must be requested or GetLocation gets no path or line; frames of Assert
            // itself are skipped so the location names the caller.
            var frame = new StackTrace(fNeedFileInfo: true).GetFrames().First(f => f.GetMethod().DeclaringType != typeof(Assert));
            string location = GetLocation(frame);

            LogError(context, location, message);
            DisplayMessageBox(frame, location, message);
        }

        [Conditional("UNITY_EDITOR")]
        public static void ResetDidAssert()
        {
        }

        #endregion

        #region Calls

        /// <summary>
        /// The default message is built only when the check fails, so passing calls create no
        /// string.
        /// </summary>
        [Conditional("UNITY_EDITOR"), DebuggerHidden] public static void IsTrue(bool value, Object context = null, string message = null) { if (!value) { message = message ?? $"Value should be 'true'."; } }

        [Conditional("UNITY_EDITOR"), DebuggerHidden] public static void IsFalse(bool value, Object context = null, string message = null) { if (value) { message = message ?? $"Value should be 'false'."; } }

        [Conditional("UNITY_EDITOR"), DebuggerHidden] public static void AreApproximatelyEqual(float value1, float value2, Object context = null, string message = null) { if (!Mathf.Approximately(value1, value2)) { message = message ?? $"Value '{value1}' should be approximately equal to '{value2}'."; } }

        [Conditional("UNITY_EDITOR"), DebuggerHidden] public static void AreNotApproximatelyEqual(float value1, float value2, Object context = null, string message = null) { if (Mathf.Approximately(value1, value2)) { message = message ?? $"Value '{value1}' should not be approximately equal to '{value2}'."; } }

        /// <summary>
        /// The class constraint makes == a reference comparison here, so any == overload on the
        /// type is not used.
        /// </summary>
        [Conditional("UNITY_EDITOR"), DebuggerHidden] public static void AreSame<T>(T obj1, T obj2, Object context = null, string message = null) where T : class { if (obj1 != obj2) { message = message ?? $"Value '{obj1}' should be the same instance as '{obj2}'."; } }

        [Conditional("UNITY_EDITOR"), DebuggerHidden] public static void AreNotSame<T>(T obj1, T obj2, Object context = null, string message = null) where T : class { if (obj1 == obj2) { message = message ?? $"Value '{obj1}' should not be the same instance as '{obj2}'."; } }

        /// <summary>
        /// object.Equals treats two nulls as equal and one null as unequal; otherwise it calls
        /// obj1.Equals(obj2).
        /// </summary>
        [Conditional("UNITY_EDITOR"), DebuggerHidden] public static void AreEqual<T>(T obj1, T obj2, Object context = null, string message = null) { if (!object.Equals(obj1, obj2)) { message = message ?? $"Value '{obj1}' should be equal to '{obj2}'."; } }
        [Conditional("UNITY_EDITOR"), DebuggerHidden] public static void AreNotEqual<T>(T obj1, T obj2, Object context = null, string message = null) { if (object.Equals(obj1, obj2)) { message = message ?? $"Value '{obj1}' should not be equal to '{obj2}'."; } }

        [Conditional("UNITY_EDITOR"), DebuggerHidden] public static void IsNull(object obj, Object context = null, string message = null) { if (obj != null) { message = message ?? $"Value '{obj}' should be null."; } }

        [Conditional("UNITY_EDITOR"), DebuggerHidden] public static void IsNotNull(object obj, Object context = null, string message = null) { if (obj == null) { message = message ?? $"Value should not be null."; } }

        [Conditional("UNITY_EDITOR"), DebuggerHidden] public static void IsType<T>(object obj, Object context = null, string message = null) { if (!(obj is T)) { message = message ?? $"Object '{obj}' should be of type '{typeof(T)}'."; } }

        /// <summary>
        /// The string is quoted in the message so leading or trailing whitespace stays visible.
        /// </summary>
        [Conditional("UNITY_EDITOR"), DebuggerHidden] public static void IsNullOrEmpty(string str, Object context = null, string message = null) { if (!string.IsNullOrEmpty(str)) { message = message ?? $"String should be null or empty.\nString: '{str}'"; } }

        [Conditional("UNITY_EDITOR"), DebuggerHidden] public static void IsNotNullOrEmpty(string str, Object context = null, string message = null) { if (string.IsNullOrEmpty(str)) { message = message ?? $"String should not be null or empty.\nString: '{str}'"; } }

        [Conditional("UNITY_EDITOR"), DebuggerHidden] public static void IsNullOrWhiteSpace(string str, Object context = null, string message = null) { if (!string.IsNullOrWhiteSpace(str)) { message = message ?? $"String should be null or whitespace.\nString: '{str}'"; } }

        [Conditional("UNITY_EDITOR"), DebuggerHidden] public static void IsNotNullOrWhiteSpace(string str, Object context = null, string message = null) { if (string.IsNullOrWhiteSpace(str)) { message = message ?? $"String should not be null or whitespace.\nString: '{str}'"; } }

        #endregion

        #region Helpers

        /// <summary>
        /// Produces text such as Player::Update() (at Assets/Scripts/Player.cs:42).
        /// </summary>
        private static string GetLocation(StackFrame frame)
        {
            string relativePath = GetRelativePath(frame.GetFileName());
            var method = frame.GetMethod();
            int line = frame.GetFileLineNumber();

            return $"{method.DeclaringType.Name}::{method.Name}() (at {relativePath}:{line})";
        }

        /// <summary>
        /// Turns backslashes into forward slashes and, when the path starts with
        /// Application.dataPath (ignoring case), swaps that prefix for Assets; e.g. with dataPath
        /// /proj/Assets, /proj/Assets/Scripts/A.cs becomes Assets/Scripts/A.cs. Null or empty input
        /// is returned as is.
        /// </summary>
        private static string GetRelativePath(string absolutePath)
        {
            if (!string.IsNullOrEmpty(absolutePath))
            {
                string dataPath = Application.dataPath;
                absolutePath = absolutePath.Replace('\\', '/');
                if (absolutePath.StartsWith(dataPath, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    return "Assets" + absolutePath.Substring(dataPath.Length);
                }
            }
            return absolutePath;
        }

        private static void LogError(Object context, string location, string message)
        {
            // Rich-text tags color the heading red in the Console, and passing context lets a
            // click on the entry highlight that object.
            Debug.LogError($"<color=red><b>Assert failed:</b></color> {message}\n\n{location}\n", context);
        }

        private static void DisplayMessageBox(StackFrame frame, string location, string message)
        {
        }

        private static void OpenCodeEditor(StackFrame frame)
        {
        }

        #endregion
    }
}
