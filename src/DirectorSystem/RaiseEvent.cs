/*
 * Raises the configured game event and finishes at once.
 */
namespace DirectorSystem
{
    [CreateDirectionMenu("Events/Raise")]
    class RaiseEvent : Direction
    {
        [UnityEngine.SerializeField] private GameEvent toRaise;

        public override void Start()
        {
            toRaise.Raise();
            Stop();
        }
    }
}
