/*
 * Starts a sound effect with no position when the component is enabled, and stops that voice with
 * the configured fade when it is disabled.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Fentafen.Audio
{
    public class PlaySfxWhileEnabled : MonoBehaviour
    {
        [SerializeField]
        private SoundEffect m_Effect = null;
        [SerializeField]
        private bool m_Loop = false;
        [SerializeField, Min(0)]
        private float m_FadeOutDuration = 0f;
        
        /// <summary>
        /// Stays 0 when no effect is set or AudioManager.Sfx is null, and then OnDisable makes no
        /// call.
        /// </summary>
        private int m_VoiceID = 0;

        private void OnEnable()
        {
            if(m_Effect != null)
            {
                m_VoiceID = AudioManager.Sfx?.Play(m_Effect, null, loop: m_Loop) ?? 0;
            }
        }

        private void OnDisable()
        {
            if (m_VoiceID > 0)
            {
                AudioManager.Sfx?.Stop(m_VoiceID, m_FadeOutDuration);
            }
        }
    }
}
