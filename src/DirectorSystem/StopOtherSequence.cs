/*
 * Tells DirectorController to stop the chosen Sequence, then calls Stop in the same call without
 * waiting.
 */
namespace DirectorSystem
{
    using UnityEngine;

    [CreateDirectionMenu("Sequences/Stop Other")]
    class StopOtherSequence : Direction
    {
        [SerializeField] private Sequence sequenceToStop;

        public override void Start()
        {
            DirectorController.Instance.StopSequence(sequenceToStop);
            Stop();
        }
    }
}
