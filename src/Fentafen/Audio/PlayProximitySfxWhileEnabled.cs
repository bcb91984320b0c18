/*
 * Plays a sound effect while the component is enabled and scales its volume by the distance to a
 * target. OnEnable starts the voice at the current volume, LateUpdate works the volume out again
 * each frame, and OnDisable stops the voice with a fade and clears the id.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Fentafen.Audio
{
    public class PlayProximitySfxWhileEnabled : MonoBehaviour
    {
        [SerializeField]
        private SoundEffect m_Effect = null;
        [SerializeField]
        private bool m_Loop = false;
        [SerializeField, Min(0)]
        private float m_FadeOutDuration = 0f;

        [Header("Proximity Settings")]
        [SerializeField]
        private Transform m_ProximityTarget = null;
        [SerializeField]
        private AnimationCurve m_ProximityVolume = AnimationCurve.Linear(0, 1, 5, 0);

        private int m_VoiceID = 0;

        private void OnEnable()
        {
            if(m_Effect != null)
            {
                m_VoiceID = AudioManager.Sfx?.Play(m_Effect, transform.position, m_Loop, GetVolume()) ?? 0;
            }
        }

        protected void LateUpdate()
        {
            if(m_VoiceID > 0)
            {
                AudioManager.Sfx?.SetVolume(m_VoiceID, GetVolume());
            }
        }

        private void OnDisable()
        {
            if (m_VoiceID > 0)
            {
                AudioManager.Sfx?.Stop(m_VoiceID, m_FadeOutDuration);
                m_VoiceID = 0;
            }
        }

        private float GetVolume()
        {
            if(m_ProximityTarget != null)
            {
                // Vector2.Distance ignores z, so only the x and y separation changes the volume.
                // Without a target, the volume stays at 1.
                float distance = Vector2.Distance(transform.position, m_ProximityTarget.position);
                return m_ProximityVolume.Evaluate(distance);
            }
            return 1f;
        }
    }
}
