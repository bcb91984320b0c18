/*
 * Applies an audio effect through the AudioManager instance, if one exists, for m_Duration, using
 * 0 when no duration reference is set, then stops.
 */
using Fentafen.Audio;
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Audio/Apply Audio Effect")]
    class SetAudioEffect : Direction
    {
        /// <summary>
        /// FormerlySerializedAs keeps values stored under the names effect and duration.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("effect")]
        [SerializeField] AudioEffect m_Effect;
        [UnityEngine.Serialization.FormerlySerializedAs("duration")]
        [SerializeField] FloatRef m_Duration;
        public override void Start()
        {
            ObjectExtensions.Ref(AudioManager.Instance)?.ApplyEffect(m_Effect, m_Duration?.value ?? 0f);
            Stop();
        }
    }
}
