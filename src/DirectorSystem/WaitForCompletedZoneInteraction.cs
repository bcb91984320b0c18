/*
 * Waits until the player has finished interacting with a zone. While running, it raises the bound
 * zone's ongoingInteractions count and, with constrain set, stores the zone in constrainZone; Stop
 * undoes both. A zone event with a zone already bound marks the interaction as begun, and a
 * further player interaction cancels it. A player event then ends the wait when the player is idle
 * with no target chair, or sitting idle in the targeted chair.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Wait/Completed Zone Interaction")]
    class WaitForCompletedZoneInteraction : Direction, IGameEventListener
    {
        [HideInInspector][SerializeField] GameEvent playerInteraction;
        [HideInInspector][SerializeField] ActorVar player;
        [HideInInspector][SerializeField] ZoneVar constrainZone;

        [SerializeField] ZoneVar zone;
        [SerializeField] bool constrain = false;

        /// <summary>
        /// interactionBegun is set once the zone variable is raised while a zone is bound; player
        /// events count only after that.
        /// </summary>
        private bool interactionBegun;
        /// <summary>
        /// boundZone is the zone whose ongoingInteractions this direction has incremented. It is
        /// nulled whenever that count is given back, so each increment is decremented once.
        /// </summary>
        private Zone boundZone;
        /// <summary>
        /// targetedChair is the chair the player must end up sitting in; while it is null, plain
        /// idle completes the wait.
        /// </summary>
        private ZoneChair targetedChair;

        public override void Start()
        {
            // With no zone to watch, the direction stops at once, before registering, incrementing
            // or constraining.
            if (zone.Ref()?.value == null)
            {
                Stop();
                return;
            }

            playerInteraction.RegisterListener(this);
            zone.RegisterListener(this);
            player.RegisterListener(this);

            interactionBegun = false;

            boundZone = zone.value;
            // This increment is matched by the decrement in Stop or in the zone-cleared branch of
            // OnEventRaised.
            boundZone.ongoingInteractions++;

            // The target starts as the zone itself when that zone is a chair; a later zone event
            // may switch it to the arrival zone's chair.
            targetedChair = boundZone as ZoneChair;

            if (!constrain) return;

            // An existing constraint is overwritten after an error is logged.
            if (constrainZone.value != null)
            {
                Debug.LogError($"Attempting to constrain multiple zones at once. Initially constrained to {constrainZone.value.name}, will now be {zone.value.name}");
            }
            constrainZone.value = zone;
        }

        public override void Stop()
        {
            playerInteraction.UnregisterListener(this);
            zone.UnregisterListener(this);
            player.UnregisterListener(this);

            if (boundZone != null)
            {
                boundZone.ongoingInteractions--;
                boundZone = null;
            }

            // With constrain set, the constraint is cleared on every Stop.
            if (constrain)
                constrainZone.value = null;

            base.Stop();
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            if (raisedEvent == zone)
            {
                // A new zone value arriving while none is bound is bound and counted as an
                // interaction.
                if (boundZone == null && zone.value != null)
                {
                    boundZone = zone.value;
                    boundZone.ongoingInteractions++;
                }
                else if (zone.value == null)
                {
                    // A cleared zone value gives back the count taken for the bound zone.
                    boundZone.ongoingInteractions--;
                    boundZone = null;
                }
                else
                {
                    // Here the zone was raised while a zone is bound. An arrival zone marked
                    // doNotArriveAt ends the wait; otherwise the interaction begins.
                    if (boundZone.arrivalZone.doNotArriveAt)
                    {
                        Stop();
                        return;
                    }

                    if (boundZone.arrivalZone is ZoneChair zoneChair)
                        targetedChair = zoneChair;

                    interactionBegun = true;
                }
            }
            else if (interactionBegun && raisedEvent == playerInteraction)
            {
                // Another player interaction resets the flag, so player states are ignored until
                // the zone is raised again.
                interactionBegun = false;
            }
            else if (interactionBegun && raisedEvent == player)
            {
                if (player.value == null) return;

                // Being idle with no target chair, or sitting idle in the targeted chair, counts
                // as a completed interaction.
                if (targetedChair == null && player.value.State == ActorStateLibrary.Idle)
                {
                    Stop();
                }
                else if (player.value.State == ActorStateLibrary.SittingIdle && targetedChair == player.value.Chair)
                {
                    Stop();
                }
            }
        }
    }
}
