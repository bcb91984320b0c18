/*
 * Declares the variable asset, function and reference types for string. Strings are saved through
 * the IConvertible path, and the exposed equality compares text, because == on string compares
 * contents.
 */
using System;
using UnityEngine;

[Serializable]
[CreateAssetMenu(menuName = "Vars / String")]
public class StringVar : GenericVar<string, StringVar, StringFunc, StringRef> {}

[Serializable]
public class StringFunc : GenericFunc<string> {}

[Serializable]
public class StringRef : GenericRef<string, StringVar, StringFunc, StringRef>
{
    [ExposedFunction("Equality/String")]
    private static bool IsEqualTo(StringRef a, StringRef b) => a?.value == b?.value;
}
