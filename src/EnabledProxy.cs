/*
 * Sets a target component's enabled state from a bool reference on enable and again whenever any
 * trigger event is raised, so the target follows the value while this proxy is enabled.
 */
using UnityEngine;

public class EnabledProxy : MonoBehaviour, IGameEventListener
{
    [SerializeField]
    private MonoBehaviour target;

    [SerializeField]
    private BoolRef enable;

    [SerializeField]
    private GameEvent[] triggers;

    void OnEnable()
    {
        target.enabled = enable;

        foreach (var trigger in triggers)
        {
            trigger.RegisterListener(this);
        }
    }

    void OnDisable()
    {
        foreach (var trigger in triggers)
        {
            trigger.UnregisterListener(this);
        }
    }

    public void OnEventRaised(GameEvent raisedEvent)
    {
        target.enabled = enable;
    }
}
