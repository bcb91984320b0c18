/*
 * Starts or stops music when the object is enabled or first started, as the mode selects. OnEnable
 * runs on every re-enable, while Start runs once. A null track stops music. Without a custom
 * fade-out, null is passed so the manager's default duration applies.
 */
using UnityEngine;

namespace Fentafen.Audio {
    public class PlayMusic : MonoBehaviour {
        private enum Modes {
            OnEnable,
            Start,
        }

        [SerializeField] private Modes m_Mode;
        [SerializeField] private BaseMusicTrack m_Track;
        [SerializeField] private bool m_UseCustomFadeOut;
        [SerializeField] private float m_CustomFadeOutDuration = 1f;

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

        private void Play() {
            if (m_Track != null) {
                // The conditional yields float? so the manager default applies when the custom
                // duration is off.
                AudioManager.Music.Play(m_Track, m_UseCustomFadeOut ? m_CustomFadeOutDuration : null);
            } else {
                AudioManager.Music.Stop(m_UseCustomFadeOut ? m_CustomFadeOutDuration : null);
            }
        }
    }
}
