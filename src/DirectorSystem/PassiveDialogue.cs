/*
 * Starts dialogue at the configured node through the shared controller and finishes at once,
 * without waiting for the dialogue to end.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Dialogue/Passive Dialogue")]
    class PassiveDialogue : Direction
    {
        [SerializeField] private string node;

        public override void Start()
        {
            DialogueController.instance.StartDialogue(node, null, false, true, true);
            Stop();
        }
    }
}
