/*
 * Obsolete direction that keeps a serialized scene name; its Start does no work.
 */
using System;
using UnityEngine;


namespace DirectorSystem {
    [CreateDirectionMenu("Reset Game (obsolete)")]
    [Obsolete]
    class ResetGame : Direction
    {
        [SerializeField] string scene;

        public override void Start()
        {
        }
    }
}
