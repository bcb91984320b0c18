/*
 * Writes the configured DialogueStyle into the DialogueStyleVar when the direction starts, then
 * finishes at once by calling Stop.
 */
namespace DirectorSystem
{
    using UnityEngine;
    [CreateDirectionMenu("Set Var/Dialogue Style")]
    class SetDialogueStyleVar : Direction
    {
        [SerializeField] private DialogueStyleVar var;
        [SerializeField] private DialogueStyle value;

        public override void Start()
        {
            var.value = value;
            Stop();
        }
    }
}
