/*
 * Sets the allow-player-control variable to false and completes at once.
 */
using UnityEngine;

namespace DirectorSystem
{
    class DisallowPlayerControl : Direction
    {
        [Tooltip("Should be set to the var asset that enables/disables player interaction: 'Allow Player Control'")]
        [SerializeField]
        BoolVar allowPlayerControl = default;

        public override void Start() 
        {
            allowPlayerControl.value = false;
            Stop();
        }
    }
}
