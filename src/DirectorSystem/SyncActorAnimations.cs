/*
 * Plays every animation entry from the syncWith actor's current animation time, so the entries run
 * in step with that actor. With continueAfterComplete set, the direction stops when an entry first
 * completes; otherwise it stops as soon as all entries have started.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Actors/Sync Animations")]
    class SyncActorAnimations : Direction
    {
        [SerializeField] BoolRef continueAfterComplete;
        [SerializeField] ActorVar syncWith;
        [SerializeField] List<CustomAnimationData> entries;

        bool hasStopped;

        public override void Start()
        {
            // Reset here so each run can stop once again.
            hasStopped = false;

            float startTime = syncWith.value.GetAnimationTime();

            if (continueAfterComplete)
            {
                foreach (var entry in entries)
                    entry.PlayFromTime(startTime, OnEntryComplete);
            }
            else
            {
                foreach (var entry in entries)
                    entry.PlayFromTime(startTime);

                Stop();
            }
        }

        /// <summary>
        /// Only the first completion callback stops the direction; entries that finish later do
        /// nothing until Start clears hasStopped.
        /// </summary>
        private void OnEntryComplete()
        {
            if (hasStopped) return;
            hasStopped = true;
            Stop();
        }
    }
}
