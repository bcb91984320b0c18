/*
 * Listener that stays registered like its base but invokes the response only when the condition
 * reads true at the moment the event is raised.
 */
using UnityEngine;
using UnityEngine.Events;

public class ConditionalGameEventListener : GameEventListener
{
    [SerializeField]
    private BoolRef condition;

    public override void OnEventRaised(GameEvent raisedEvent)
    {
        if (condition)
            base.OnEventRaised(raisedEvent);
    }
}
