/*
 * Calls ResetVars on each configured var asset type in array order, then stops; an empty array
 * only stops.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Reset Vars To Defaults")]
    class ResetVarsToDefaults : Direction
    {
        [SerializeField] VarAssetType[] typesToReset;

        public override void Start()
        {
            foreach (VarAssetType registry in typesToReset)
            {
                registry.ResetVars();
            }

            Stop();
        }
    }
}
