/*
 * Stops every Sequence in a SequenceSet, after first pointing each one's current direction at this
 * object as its complete handler.
 */
namespace DirectorSystem
{
    using UnityEngine;

    [CreateDirectionMenu("Sequences/Stop Set")]
    class StopSetOfSequences : Direction, IDirectionCompleteHandler
    {
        [SerializeField] private SequenceSet sequenceSetToStop;

        public override void Start()
        {
            // All handlers are replaced in a separate loop, so none is left in place when the
            // first sequence is stopped.
            foreach (Sequence sequence in sequenceSetToStop)
            {
                sequence.CurrentDirection.CompleteHandler = this;
            }

            foreach (Sequence sequence in sequenceSetToStop)
            {
                DirectorController.Instance.StopSequence(sequence);
            }
            Stop();
        }

        /// <summary>
        /// Empty, so a completion routed here by the first loop in Start leads nowhere.
        /// </summary>
        public void DirectionComplete(Direction direction)
        {
        }
    }
}
