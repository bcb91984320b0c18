/*
 * Turns destroyed Unity objects into real null, so ?. and ?? can be used on them.
 */
using UnityEngine;

public static class ObjectExtensions {
    [System.Diagnostics.DebuggerHidden]
    public static T Ref<T>(this T obj) where T : Object {
        return obj == null ? null : obj;
    }
}
