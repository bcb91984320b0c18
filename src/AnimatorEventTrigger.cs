/*
 * Animator state behaviour that, on entering or exiting its state, raises an optional GameEvent
 * and then calls WaitFor or Resolve on an optional SyncEvent with a configured name. Enter and
 * exit are set up independently, and a null reference skips its step.
 */
using UnityEngine;

public class AnimatorEventTrigger : StateMachineBehaviour
{
    /// <summary>
    /// Picks which SyncEvent call a hook makes; the configured name is passed unchanged to either
    /// call.
    /// </summary>
    enum SyncEventAction
    {
        WaitFor,
        Resolve
    }

    [SerializeField]
    private GameEvent onEnterEvent;

    [Space]
    [SerializeField]
    private SyncEvent onEnterSyncEvent;

    [SerializeField]
    private string onEnterSyncName;

    [SerializeField]
    private SyncEventAction onEnterSyncAction;

    [Space]
    [SerializeField]
    private GameEvent onExitEvent;

    [Space]
    [SerializeField]
    private SyncEvent onExitSyncEvent;

    [SerializeField]
    private string onExitSyncName;

    [SerializeField]
    private SyncEventAction onExitSyncAction;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The plain event is raised before the sync call, so its listeners run before WaitFor or
        // Resolve.
        if (onEnterEvent != null)
            onEnterEvent.Raise();

        if (onEnterSyncEvent != null)
        {
            switch(onEnterSyncAction)
            {
                case SyncEventAction.WaitFor: onEnterSyncEvent.WaitFor(onEnterSyncName); break;
                case SyncEventAction.Resolve: onEnterSyncEvent.Resolve(onEnterSyncName); break;
            }
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (onExitEvent != null)
            onExitEvent.Raise();

        if (onExitSyncEvent != null)
        {
            switch(onExitSyncAction)
            {
                case SyncEventAction.WaitFor: onExitSyncEvent.WaitFor(onExitSyncName); break;
                case SyncEventAction.Resolve: onExitSyncEvent.Resolve(onExitSyncName); break;
            }
        }
    }
}
