/*
 * Asset-based event that keeps a list of listeners and calls each one's OnEventRaised when raised.
 * Raise works on a snapshot of the list, so listeners may register or unregister while a raise is
 * running.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Events/Game Event")]
public class GameEvent : ScriptableObject
{
    [SerializeField]
    private bool logWhenFired;

    private readonly List<IGameEventListener> listeners = new List<IGameEventListener>();

    /// <summary>
    /// Listeners still waiting in the current raise; Raise takes them from the end, so listeners
    /// are called in reverse registration order.
    /// </summary>
    private readonly List<IGameEventListener> listenersToNotify = new List<IGameEventListener>();

    private bool isNotifyingListeners = false;

    public IEnumerable<IGameEventListener> Listeners => listeners;

    public void RegisterListener(IGameEventListener listener)
    {
        // Duplicates are not checked, so a listener registered twice is called twice per raise.
        listeners.Add(listener);
    }

    public void UnregisterListener(IGameEventListener listener, bool ignoreWarning = false)
    {
        if (!listeners.Remove(listener) && !ignoreWarning)
            Debug.LogWarning($"Tried to unregister {listener} from GameEvent {name} but it wasn't registered to begin with.");

        // Removing it from the pending list as well stops a listener unregistered mid-raise from
        // being called later in the same raise.
        if (isNotifyingListeners)
            listenersToNotify.Remove(listener);
    }

    public void Raise()
    {
        if (logWhenFired)
            Debug.Log($"Event Fired: {name} @ {Time.time}");

        listenersToNotify.Clear();
        // A listener registered during this raise is not in the snapshot and first hears the next
        // raise.
        listenersToNotify.AddRange(listeners);

        isNotifyingListeners = true;

        while (listenersToNotify.Count > 0)
        {
            var listener = listenersToNotify[listenersToNotify.Count - 1];
            listenersToNotify.RemoveAt(listenersToNotify.Count - 1);
            listener.OnEventRaised(this);
        }

        isNotifyingListeners = false;
    }

    public void PrintListeners()
    {
        foreach(var listener in listeners)
        {
            if (listener is Object unityObj)
                Debug.Log(unityObj.name + " is a listener of " + name, unityObj);
            else
                Debug.Log($"{listener} is a listener of {name}");
        }
    }

    public virtual void Reset()
    {
        listeners.Clear();
    }
}
