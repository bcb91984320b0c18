/*
 * Starts the named dialogue node through DialogueController with defaultTalker and a true flag. It
 * then finishes in the same call instead of waiting on any dialogue event.
 */
using UnityEngine;

namespace DirectorSystem
{
    // Use a DIFFERENT direction for conversations with guests.
    [CreateDirectionMenu("Dialogue/Gameplay Dialogue")]
    class GameplayDialogue : Direction
    {
        [SerializeField] private string node;
        [SerializeField] private Talker defaultTalker;

        public override void Start()
        {
            DialogueController.instance.StartDialogue(node, defaultTalker, true);

            Stop();
        }
    }
}
