/*
 * Asks DialogueController to end the current dialogue immediately, then waits for dialogueComplete
 * before calling Stop and unregistering.
 */
namespace DirectorSystem
{
    using UnityEngine;

    [CreateDirectionMenu("Dialogue/Stop Dialogue")]
	class StopDialogue : Direction, IGameEventListener
    {
        [HideInInspector][SerializeField] private GameEvent dialogueComplete;
        public override void Start()
        {
            // Registered before EndImmediately so a completion raised during that call is not
            // missed.
            dialogueComplete.RegisterListener(this);
            DialogueController.instance.EndImmediately();
        }

        public override void Stop()
        {
            dialogueComplete.UnregisterListener(this);
            base.Stop();
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            Stop();
        }
    }
}
