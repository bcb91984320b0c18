/*
 * Plays a sound effect on Start or on each enable, as the mode selects. It can also play an end
 * effect when the object is disabled or destroyed. Both effects are positioned at the target
 * object's transform. When no position can be read from the target, a null position is passed
 * instead. Nothing plays when the chosen effect is unset.
 */
using UnityEngine;

namespace Fentafen.Audio {
    public class PlaySfx : MonoBehaviour {
        private enum Modes {
            OnEnable,
            Start,
        }

        private enum EndModes {
            None,
            OnDisable,
            OnDestroy,
        }

        [SerializeField] private Modes m_Mode;
        [SerializeField] private EndModes m_EndMode;
        [SerializeField] private SoundEffect m_Effect;
        [SerializeField] private SoundEffect m_EndEffect;
        /// <summary>
        /// This is the source of the playback position. If it is unset, effects play with no
        /// position.
        /// </summary>
        [SerializeField] private ActorVar m_Target;

        protected void Start() {
            if (m_Mode == Modes.Start) {
                Play();
            }
        }

        protected void OnEnable() {
            if (m_Mode == Modes.OnEnable) {
                Play();
            }
        }

        protected void OnDisable() {
            if (m_EndMode == EndModes.OnDisable) {
                PlayEnd();
            }
        }

        protected void OnDestroy() {
            if (m_EndMode == EndModes.OnDestroy) {
                PlayEnd();
            }
        }

        private void Play() {
            if (m_Effect != null) {
                // Each ?. step stops at a missing link, leaving pos null.
                var pos = m_Target.Ref()?.value.Ref()?.transform.position;
                AudioManager.Sfx?.Play(m_Effect, pos);
            }
        }

        private void PlayEnd() {
            if (m_EndEffect != null) {
                var pos = m_Target.Ref()?.value.Ref()?.transform.position;
                // Reads the position again at end time, so the end effect plays where the target
                // is at that moment.
                AudioManager.Sfx.Play(m_EndEffect, pos);
            }
        }
    }
}
