using UnityEngine;

/// <summary>
/// A general purpose UI for performing custom UI effects.
/// </summary>
internal class InteractionCustomUI : InteractionUI
{
    #region Variables
    [SerializeField] private GameObject visual;
    #endregion

    #region Interaction UI Overrides
    /// <summary>
    /// Called when an interaction is activated
    /// </summary>
    /// <param name="interaction">The interaction that has been activated</param>
    public override void Activated(Interaction interaction, bool includePulse = false)
    {
        visual.SetActive(true);
    }

    /// <summary>
    /// Called when an interaction is deactivated
    /// </summary>
    public override void Deactivated()
    {
        visual.SetActive(false);
    }
    #endregion
}
