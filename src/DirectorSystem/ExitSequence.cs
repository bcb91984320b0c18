/*
 * Stops the sequence held in Sequence through DirectorController instead of calling its own Stop.
 */
namespace DirectorSystem
{
    [CreateDirectionMenu("Sequences/Exit Sequence")]
    class ExitSequence : Direction
    {
        public override void Start()
        {
            DirectorController.Instance.StopSequence(Sequence);
        }
    }
}
