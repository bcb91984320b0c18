/*
 * Each time the object is enabled, starts its ambient effect, or stops ambient sound with an
 * argument of 1 when none is set.
 */
using UnityEngine;

namespace Fentafen.Audio {
    public class PlayAmbientSfx : MonoBehaviour {
        [SerializeField] private AmbientEffect m_Effect;

        protected void OnEnable() {
            if (m_Effect != null) {
                AudioManager.AmbientSfx.Play(m_Effect);
            } else {
                AudioManager.AmbientSfx.Stop(1);
            }
        }
    }
}
