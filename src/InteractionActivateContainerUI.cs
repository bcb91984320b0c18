/*
 * Shows a container while its interaction is active and hides it on deactivation; the pulse option
 * is ignored.
 */
using UnityEngine;

internal class InteractionActivateContainerUI : InteractionUI
{
    [SerializeField]
    private GameObject container;

    public override void Activated(Interaction interaction, bool includePulse = false)
    {
        container.SetActive(true);
    }

    public override void Deactivated()
    {
        container.SetActive(false);
    }
}
