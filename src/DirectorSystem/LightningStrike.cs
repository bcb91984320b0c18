/*
 * Fires one lightning strike through the LightningController instance and ends at once. With no
 * instance, it logs an error and ends without striking.
 */
using UnityEngine;

namespace DirectorSystem {
	
    [CreateDirectionMenu("Effects/Lightning Strike")]
    internal class LightningStrike : Direction {
        [SerializeField] bool useCustomCurve;
        [SerializeField] AnimationCurve curve;
        [SerializeField] bool useThunderDelay;
        [SerializeField] float thunderDelay;

        public override void Start() {
            if (LightningController.instance == null) {
                Debug.LogError("Attempting to perform lightning strike with no lightning controller.");
                Stop();
                return;
            }

            LightningController lc = LightningController.instance;

            // Null is passed for the curve when useCustomCurve is off and for the delay when
            // useThunderDelay is off, so the serialized curve and thunderDelay are ignored in
            // those cases.
            lc.Strike(useCustomCurve ? curve : null, useThunderDelay ? thunderDelay : (float?)null);
            
            Stop();
        }
    }
}
