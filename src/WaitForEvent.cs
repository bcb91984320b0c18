using UnityEngine;

/// <summary>
/// Yield instruction that waits until the event is next raised. It listens from construction, so
/// a raise between making it and yielding it still ends the wait.
/// </summary>
public class WaitForEvent : CustomYieldInstruction, IGameEventListener
{
    private readonly GameEvent m_Event;
    private bool m_Raised;

    public WaitForEvent(GameEvent gameEvent)
    {
        m_Event = gameEvent;
        m_Event.RegisterListener(this);
    }

    public override bool keepWaiting => !m_Raised;

    public void OnEventRaised(GameEvent raisedEvent)
    {
        m_Raised = true;
        m_Event.UnregisterListener(this, true);
    }
}
