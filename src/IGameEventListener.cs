/// <summary>
/// Implementers handle each GameEvent passed to OnEventRaised.
/// </summary>
public interface IGameEventListener
{
    void OnEventRaised(GameEvent raisedEvent);
}
