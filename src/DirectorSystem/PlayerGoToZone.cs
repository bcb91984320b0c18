/*
 * Moves the player like ActorGoToZone while the player-control flag is cleared. Stop sets the flag
 * back to true before the base Stop runs.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Player/Player Go To Zone")]
    class PlayerGoToZone : ActorGoToZone
    {
        [SerializeField] private BoolVar playerControlFlag;

        public override void Start()
        {
            // Cleared before base.Start so control is off for the whole move.
            playerControlFlag.value = false;
            base.Start();
        }

        public override void Stop()
        {
            playerControlFlag.value = true;
            base.Stop();
        }
    }
}
