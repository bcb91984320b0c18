/*
 * Scene component that registers with its GameEvent while enabled and invokes its inspector
 * UnityEvent response on each raise. OnEventRaised is virtual so subclasses can filter the
 * response.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class GameEventListener : MonoBehaviour, IGameEventListener
{
    [SerializeField]
    private GameEvent gameEvent;

    [SerializeField]
    private UnityEvent response;

    void OnEnable()
    {
        gameEvent.RegisterListener(this);
    }

    void OnDisable()
    {
        gameEvent.UnregisterListener(this);
    }

    public virtual void OnEventRaised(GameEvent raisedEvent)
    {
        response.Invoke();
    }
}
