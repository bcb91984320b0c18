/*
 * Copies the configured zone into the hidden prompt-zone variable, or null when no zone variable
 * is set, and finishes.
 */
using DirectorSystem;
using UnityEngine;

namespace DirectorSystem
{
    class PromptZone : Direction
    {
        [SerializeField, HideInInspector] private ZoneVar promptZone;
        [SerializeField] private ZoneVar zone;

        public override void Start()
        {
            promptZone.value = (zone == null) ? null : zone.value;
            Stop();
        }
    }
}
