/*
 * Plays the configured ambient effect. When Ref() yields null, it stops the current ambient sound
 * with an argument of 1 instead. It finishes at once either way.
 */
using UnityEngine;
using Fentafen.Audio;

namespace DirectorSystem
{
    [CreateDirectionMenu("Audio/Play Ambient Sfx")]
    class PlayAmbientSfx : Direction
    {
        [SerializeField] private AmbientEffect m_Effect;

        public override void Start()
        {
            Debug.Log("<color=magenta>[PlayAmbientSfx] Start: track=" + (m_Effect.Ref()?.name ?? "[NULL]") + "</color>");
            // A null effect means stop, not play nothing.
            if (m_Effect.Ref() == null)
            {
                AudioManager.AmbientSfx.Stop(1f);
            }
            else
            {
                m_Effect.Ref().Play();
            }
            Stop();
        }
    }
}
