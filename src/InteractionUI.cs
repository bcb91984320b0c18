/*
 * Base for interaction widgets. Every hook is an empty virtual, so subclasses override only the
 * events they react to.
 */
using UnityEngine;

public abstract class InteractionUI : MonoBehaviour
{
    public virtual void Activated(Interaction interaction, bool includePulse = false) { }

    public virtual void Deactivated() { }

    public virtual void ResetUI() { }

    public virtual void StateChanged() { }

    public virtual void PositionUpdate(Vector3 position) { }

    public virtual void TimerUpdate(float normalizedTime) { }

    public virtual void InteractionSchemeUpdate() {}

}
