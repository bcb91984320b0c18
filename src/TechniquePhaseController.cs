using System;
using System.Collections;
using UnityEngine;

[CreateAssetMenu(
    fileName = "Technique Phase Controller",
    menuName =  "Technique Phase Controller",
    order = 0
)]
public class TechniquePhaseController : GameEvent, IEnumerator, IGameEventListener
{
    // after each animation event (i.e raise) check to see if we have a barrier to hold us up (or let us through)
        // if we have a barrier, run a loop and wait until it's cleard
        // listen for raises against this asset which will clear said barrier

    [SerializeField] private bool logPhases;
    [SerializeField] private StringVar barrier;
    [SerializeField] private StringVar completed;
    
    /// <summary>
    /// Holds the space-separated parts of the barrier value, rebuilt each time the barrier event
    /// fires.
    /// </summary>
    [NonSerialized] private string[] barriers; // some barriers may be compounds of multiple barriers; that being 'a b' for example... includes the barrier
    [NonSerialized] private bool skipBarrier;

    private const string LOGGING_TAG = "[Technique Phase Controller]";

    public void ClearBarrier()
    {
        barrier.value = "";
    }

    public void SkipBarrier()
    {
        skipBarrier = true;
    }

    public void SetBarrier(string phase)
    {
        // The barrier is compared by plain string equality, so surrounding quotes would stop it
        // matching phase names.
        if (phase.StartsWith("\"") || phase.EndsWith("\""))
        {
            Debug.LogWarning(LOGGING_TAG + " Barrier Phase Set Contains \" characters which may cause bugs");
        }
        
        barrier.value = phase;
    }

    public IEnumerator CompletedPhase(string phase)
    {
        // update our phase
        completed.value = phase;
        // The blocked check mirrors MoveNext: "*", an exact match, or any single part of a
        // compound barrier.
        var phaseIsBlocked = false;
        // do we have to wait?
        // yes if the barrier is not set OR the current phase is not the barrier phase'
            // there's a special case where '*' blocks everything until the barrier is cleared
        // remember, our coroutine thing will break as it will suspend upon next yield...it's better that way tho i think
        
        if (barrier.value == "*")
        {
            phaseIsBlocked = true;
        } 
        else if (phase == barrier.value)
        {
            phaseIsBlocked = true;
        }
        else if (barriers != null) // technically doesn't account for an empty barrier, but who cares
        {
            foreach (var b in barriers)
            {
                if (phase != b) continue;
                phaseIsBlocked = true;
                break;
            }
        }

        if (phaseIsBlocked) // raise the event we're blocking on... hopefully our barrier gets cleared by then
        {
            // Raising lets listeners react to the phase that is now waiting on the barrier.
            Raise();
        }

        if (logPhases)
        {
            Debug.Log($"{LOGGING_TAG} Phase Completion Reached: completed phase = {phase} | is blocked? = {phaseIsBlocked}");
        }

        // Returns the controller itself as the enumerator, not a fresh one, so all waiting
        // coroutines share its state.
        return this;
        // oh jeez: IEnumerators are also enumerable; so running over the individual items in an IEnumerator Coroutine runs over each coroutine
        // eg; if we write for(var number in GetEnumeratedCoroutine()) Debug.Log(number), it will no longer log the individual item, but the value returned by the items!
    }
    
    // we never say we're done to prevent holding up coroutines practically forever
    public bool MoveNext()
    {
        // if we're skipping the barrier, always return false
        // note that this will mean the notification setting we're waiting on persists...
            // probably don't wait on barriers without knowing their event is run
        if (skipBarrier)
        {
            if (logPhases)
            {
                Debug.Log($"{LOGGING_TAG} Barrier Skipped: barrier = {barrier.value} | completed phase = {completed.value}");
            }
            // A skip releases only one MoveNext call before being reset.
            skipBarrier = false;
            return false;
        }

        // Any completed phase waits while the barrier is "*", until it is cleared or changed.
        if (barrier.value == "*") return true;
        if (completed.value == barrier.value) return true;
        if (barriers != null) // technically doesn't account for an empty barrier, but who cares
        {
            foreach (var b in barriers)
            {
                if (completed.value != b) continue;
                return true;
            }
        }

        if (logPhases)
        {
            Debug.Log($"{LOGGING_TAG} Phase Completion Passed: " + completed.value);
        }
        return false;
    }

    public void Reset()
    {
    }

    public object Current => null;

    private void OnEnable()
    {
        VarAssetType.afterReset += AfterVarAssetTypeReset;
        barrier.RegisterListener(this); // register in case we're at a barrier
    }

    private void OnDisable()
    {
        // Listener is removed before the reset hook, in the reverse order of OnEnable.
        barrier.UnregisterListener(this, true);
        VarAssetType.afterReset -= AfterVarAssetTypeReset;
    }

    private void AfterVarAssetTypeReset(VarAssetType varAssetType)
    {
        // Only a scene state reset clears the parsed barriers and any pending skip.
        if (varAssetType != VarAssetTypeManager.instance.SceneState) return;
        // unset this so we can be in a new barrier
        barriers = null;
        skipBarrier = false;
    }

    // this works hand in hand with events... when a Var asset type is registered, beyond what we're already doing,
    // we can parse all the barriers from the barrier value, which shouldn't change
    // called when the barrier gets updated
    public void OnEventRaised(GameEvent raisedEvent)
    {
        if (logPhases)
        {
            Debug.Log(string.IsNullOrWhiteSpace(barrier.value) ? $"{LOGGING_TAG} Barrier Cleared" : $"{LOGGING_TAG} Barrier Updated: barrier = {barrier.value}");
        }
        // Split with no arguments breaks on any whitespace, so "a b" blocks both a and b.
        barriers = barrier.value.Split();
    }
}
