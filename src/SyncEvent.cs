using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A GameEvent that is raised only after every name it waits for has been resolved.
/// </summary>
[CreateAssetMenu]
public class SyncEvent : GameEvent {
    /// <summary>
    /// The current list of messages that has been waited on.
    /// </summary>
    public IEnumerable<string> WaitingFor => waitFor;

    /// <summary>
    /// Whether or not the event will fire once the wait list is empty.
    /// </summary>
    public bool isBlocked => shouldFireWhenNotBlocked;

    /// <summary>
    /// Inspector buttons for raising, listing listeners and inspecting or clearing the wait list
    /// while debugging.
    /// </summary>
    [InspectorButton(nameof(Raise), typeof(SyncEvent))]
    [InspectorButton(nameof(PrintListeners), typeof(SyncEvent))]
    [InspectorButton(nameof(ClearWaitList), typeof(SyncEvent))]
    [InspectorButton(nameof(PrintWaitList), typeof(SyncEvent))]
    [SerializeField]
    private bool debugLogWaitForAndResolves = false;

    private readonly List<string> waitFor = new List<string>();

    /// <summary>
    /// Stays set until the wait list empties and the event fires; a wait list made only of quiet
    /// waits resolves without raising.
    /// </summary>
    private bool shouldFireWhenNotBlocked = false;

    /// <summary>
    /// Adds the response on the list ready to be filled.
    /// </summary>
    public void WaitFor(IEnumerable<string> eventNames, bool quietly = false) {
        if (eventNames != null) {
            foreach (var eventName in eventNames) {
                WaitFor(eventName, quietly);
            }
        }
    }

    /// <summary>
    /// Adds the response on the list ready to be filled.
    /// </summary>
    public void WaitFor(string eventName, bool quietly = false) {
        if (debugLogWaitForAndResolves) {
            Debug.Log($"{nameof(SyncEvent)} {name}: WaitFor '{eventName}' @ {Time.time}");
        }

        // Names are unique in the list, so one Resolve always removes a wait completely.
        if (waitFor.Contains(eventName)) {
            Debug.LogWarning($"{nameof(SyncEvent)} {name}: attempted to wait for event message '{eventName}' that is already being waited on. Will not add duplicate entry to wait list.");
            return;
        }

        // Only when the first non-quiet wait is added, should the 
        // event invoke all listeners.
        shouldFireWhenNotBlocked |= !quietly;

        waitFor.Add(eventName);
    }

    /// <summary>
    /// Mark a response as received, reducing them count on the list.
    /// </summary>
    public void Resolve(string eventName) {
        if (debugLogWaitForAndResolves) {
            Debug.Log($"{nameof(SyncEvent)} {name}: Resolving '{eventName}' @ {Time.time}");
        }

        // A Resolve with no matching wait does nothing, not even raise on an empty list.
        if (!waitFor.Remove(eventName)) {
            Debug.LogWarning($"{nameof(SyncEvent)} {name}: attempted to resolve event message '{eventName}' without waiting first. Will not raise even if no more in wait list.");
            return;
        }

        // Can exit early if still waiting on more replies.
        // Or will not fire event if all messages have not been waited on.
        if (waitFor.Count > 0 || !shouldFireWhenNotBlocked) {
            return;
        }

        // Cleared before Raise so the next round of waits starts unarmed.
        shouldFireWhenNotBlocked = false;
        Raise();
    }

    private void ClearWaitList() {
        waitFor.Clear();
    }

    private void PrintWaitList() {
        Debug.Log($"{nameof(SyncEvent)} {name} is waiting on: {string.Join(", ", waitFor)}");
    }

    /// <summary>
    /// Clears the wait list and the fire flag as well.
    /// </summary>
    public override void Reset() {
        base.Reset();

        waitFor.Clear();
        shouldFireWhenNotBlocked = false;
    }
}
