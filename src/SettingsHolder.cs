using UnityEngine;

/// <summary>
/// Base of every technique's settings asset: the values a technique's act reads when it runs.
/// </summary>
public abstract class SettingsHolder : ScriptableObject
{
}
