/*
 * Plays one clip on the first source at the track volume through the music mixer group. Looping is
 * handled by AudioSource.loop, so a looping track keeps its voice playing, and the manager never
 * reaches its restart path. A non-looping track ends and the manager stops.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Fentafen.Audio {
    /// <summary>
    /// A music track that plays a single clip.
    /// </summary>
    [CreateAssetMenu(menuName = "Audio/Music Track")]
    public class MusicTrack : BaseMusicTrack {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private bool m_Loop = true;

        public override bool Loop => m_Loop;
        public override int NumVoices => 1;

        public override void InitSources(IReadOnlyList<AudioSource> sources) {
            // With no sources, nothing is played.
            if (sources != null && sources.Count >= 1) {
                var source = sources[0];
                source.clip = m_Clip;
                source.volume = Volume;
                source.outputAudioMixerGroup = AudioManager.MusicMixer?.Output;
                source.loop = m_Loop;
                source.Play();
            }
        }

        /// <summary>
        /// The track has no per-frame behaviour. Volume is fixed when the source starts.
        /// </summary>
        public override void UpdateSources(IReadOnlyList<AudioSource> sources, bool isPlaying) {

        }
    }
}
