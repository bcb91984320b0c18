/*
 * Holds tunable interaction values as an asset made from the editor's Create menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Interaction Settings", menuName = "Settings Holders/Interaction")]
internal class InteractionSettings : SettingsHolder
{
    #region Display Settings

    /// <summary>
    /// Range limits only inspector sliders to 0–1 and does not clamp values assigned in code.
    /// </summary>
    [Range(0, 1)]
    public float m_wellTimedWindow;
    [Range(0, 1)]
    public float m_perfectTimeWindow;

    [Space]
    public float m_swipeThreshold;

    public bool m_releaseToSwipe;

    #endregion
}
