/*
 * Asks the configured technique id to load itself, then ends within the same Start call.
 */
using UnityEngine;

namespace DirectorSystem {
	
    [CreateDirectionMenu("Techniques/Load")]
    internal class LoadTechnique : Direction {
        [SerializeField]
        TechniqueId techniqueId;

        public override void Start() {
            techniqueId.Load();
            Stop();
        }
    }
}
