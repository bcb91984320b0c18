/*
 * Plays a sound effect, at the target actor's position when one can be reached, and finishes at
 * once.
 */
using UnityEngine;
using Fentafen.Audio;

namespace DirectorSystem
{
    [CreateDirectionMenu("Audio/Play Sfx")]
    class PlaySfx : Direction
    {
        [SerializeField] private SoundEffect m_Effect;
        [SerializeField] private ActorVar m_Target;

        public override void Start()
        {
            Debug.Log("<color=magenta>[PlaySfx] Start: effect=" + (m_Effect.Ref()?.name ?? "[None]") + "</color>");
            if (m_Effect != null)
            {
                // The position becomes null if the target variable or its actor is missing.
                // Nothing plays when AudioManager.Sfx is null.
                Fentafen.Audio.AudioManager.Sfx?.Play(m_Effect, m_Target.Ref()?.value.Ref()?.transform.position);
            }
            Stop();
        }
    }
}
