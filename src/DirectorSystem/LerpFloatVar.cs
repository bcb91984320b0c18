/*
 * Tweens a float variable from its current value to the target over duration with DOTween, reading
 * and writing it through Getter and Setter. With continueImmediately set, the direction ends while
 * the tween keeps running. Otherwise it ends in the tween's OnComplete callback.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

namespace DirectorSystem {
	
    [CreateDirectionMenu("Set Var/Lerp Float")]
    internal class LerpFloatVar : Direction {
        [SerializeField] FloatVar var;
        [SerializeField] FloatRef value;
        [SerializeField] FloatRef duration;
        
        [Space]
		[SerializeField]
		bool continueImmediately;

		public override void Start() {
            Tween tween = DOTween.To(Getter, Setter, value, duration);
            if(continueImmediately) {
                Stop();
            }
            else {
                tween.OnComplete(Stop);
            }
		}
        
        private void Setter(float newValue) {
            var.value = newValue;
        }

        private float Getter() {
            return var.value;
        }
    }
}
