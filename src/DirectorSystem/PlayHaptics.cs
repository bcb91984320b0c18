/*
 * Plays the haptics effect when one is assigned, then finishes at once.
 */
using Fentafen.Audio;
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Audio/Play Haptics")]
    class PlayHaptics : Direction
    {
        [SerializeField] private HapticsEffect m_Effect;

        public override void Start()
        {
            if (m_Effect != null)
            {
                m_Effect.Play();
            }
            Stop();
        }
    }
}
