/*
 * Starts another Sequence through DirectorController and either finishes at once or waits for that
 * sequence's event. When SaveManager reports a resume after load and says this sequence is to be
 * resumed, it does not start it again and only waits or finishes. If the sequence is already
 * running, it logs a warning and returns without registering or calling Stop.
 */
namespace DirectorSystem
{
    using Save;
    using UnityEngine;

    [CreateDirectionMenu("Sequences/Start Sequence")]
	public class StartSequence : Direction, IGameEventListener, IDirectionCompleteHandler
    {
        [SerializeField] private Sequence sequenceToStart;
        [SerializeField] bool continueImmediately;         // whether the current sequence completes when this one starts

        public Sequence SequenceToStart { get => sequenceToStart; }

        public override void Start()
        {
            SaveManager saveManager = SaveManager.Instance;
            // saveManager may be null, in which case the normal start path is taken.
            if (saveManager != null && saveManager.IsResumingAfterLoad && saveManager.IsSequenceToBeResumed(sequenceToStart))
            {
                if (continueImmediately)
                    Stop();
                else
                {
                    sequenceToStart.RegisterListener(this);
                }
            } else
            {
                if (DirectorController.Instance.IsSequenceRunning(sequenceToStart))
                {
                    Debug.LogWarning($"Starting already running sequence {sequenceToStart}. Can be safely ignored if game started from a Run Configuration.");
                    return;
                }
                // Registering before StartSequence means an event the sequence raises while
                // starting still reaches this listener.
                if(!continueImmediately)
                    sequenceToStart.RegisterListener(this);
                DirectorController.Instance.StartSequence(sequenceToStart);
                if (continueImmediately)
                    Stop();
            }
        }

        public override void Stop()
        {
            if(!continueImmediately)
                sequenceToStart.UnregisterListener(this);
            base.Stop();
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            Stop();
        }

        /// <summary>
        /// Has an empty body, so completions reported to this handler do nothing here.
        /// </summary>
        public void DirectionComplete(Direction direction) 
        {
        }
    }
}
