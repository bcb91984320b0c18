/*
 * Plays a sound effect while the component is enabled and keeps it at the object's position.
 * OnEnable starts the voice and stores its id, LateUpdate moves the voice each frame, and
 * OnDisable stops it with a fade and clears the id.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Fentafen.Audio
{
    public class PlayPositionalSfxWhileEnabled : MonoBehaviour
    {
        [SerializeField]
        private SoundEffect m_Effect = null;
        [SerializeField]
        private bool m_Loop = false;
        [SerializeField, Min(0)]
        private float m_FadeOutDuration = 0f;

        /// <summary>
        /// 0 means no voice. Play's result also falls back to 0 when AudioManager.Sfx is null, so
        /// later calls are skipped.
        /// </summary>
        private int m_VoiceID = 0;
        
        private void OnEnable()
        {
            if (m_Effect != null)
            {
                m_VoiceID = AudioManager.Sfx?.Play(m_Effect, transform.position, m_Loop) ?? 0;
            }
        }

        protected void LateUpdate()
        {
            if (m_VoiceID > 0)
            {
                AudioManager.Sfx?.SetPosition(m_VoiceID, transform.position);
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
    }
}
