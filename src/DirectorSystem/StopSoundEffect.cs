/*
 * Stops every playing voice of a SoundEffect through AudioManager.Sfx, passing m_Duration to each
 * Stop, then finishes.
 */
namespace DirectorSystem
{
    using Fentafen.Audio;
    using UnityEngine;
    using UnityEngine.Serialization;

    [CreateDirectionMenu("Audio/Stop Sound Effect")]
    public class StopSoundEffect : Direction
    {
        [SerializeField] private SoundEffect m_Effect;
        [FormerlySerializedAs("duration")]
        [SerializeField] private FloatRef m_Duration;

        public override void Start()
        {
            var sfxManager = AudioManager.Sfx;
            // With no Sfx manager or no effect assigned, nothing is stopped but the direction
            // still finishes.
            if (sfxManager != null && m_Effect != null)
            {
                foreach (int voice in sfxManager.GetVoiceIDs(m_Effect))
                {
                    sfxManager.Stop(voice, m_Duration);
                }
            }

            Stop();
        }
    }
}
