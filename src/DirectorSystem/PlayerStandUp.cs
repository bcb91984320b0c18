/*
 * Makes a seated player stand up and finishes when the player reaches Idle. A player who is not
 * sitting finishes the direction at once.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Player/Stand Up")]
    class PlayerStandUp : Direction, IGameEventListener
    {
        [SerializeField] private ActorVar player;

        public override void Start()
        {
            ActorState playerState = player.value.State;
            // Only SittingDown and SittingIdle lead to standing up.
            if (playerState != ActorStateLibrary.SittingDown && playerState != ActorStateLibrary.SittingIdle)
            {
                Stop();
                return;
            }
            // Registered before StandUp so a state change raised during the call is received.
            player.RegisterListener(this);
            player.value.StandUp();
        }

        public override void Stop()
        {
            player.UnregisterListener(this);
            base.Stop();
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            // Any state other than Idle keeps the direction waiting.
            if (player.value.State != ActorStateLibrary.Idle)
            {
                return;
            }
            Stop();
        }
    }
}
