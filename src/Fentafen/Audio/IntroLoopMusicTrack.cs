/*
 * Plays an intro clip and then a looping clip on two sources, scheduled on the audio DSP clock so
 * the loop starts exactly when the intro ends. All timing is fixed in InitSources, and
 * UpdateSources does nothing per frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Fentafen.Audio {
    /// <summary>
    /// A music track that plays an intro to fully switch over to the loop version.
    /// </summary>
    [CreateAssetMenu(menuName = "Audio/Music Track - Intro+Loop")]
    public class IntroLoopMusicTrack : BaseMusicTrack {
        [SerializeField] private AudioClip m_IntroClip;
        [SerializeField] private AudioClip m_LoopClip;

        public override bool Loop => true;
        public override int NumVoices => 2;

        public override void InitSources(IReadOnlyList<AudioSource> sources) {
            // Fewer than two sources means nothing is set up or played.
            if (sources != null && sources.Count > 1) {
                var introSource = sources[0];
                var loopSource = sources[1];

                introSource.clip = m_IntroClip;
                introSource.volume = Volume;
                introSource.outputAudioMixerGroup = AudioManager.MusicMixer?.Output;
                introSource.loop = false;

                loopSource.clip = m_LoopClip;
                loopSource.volume = Volume;
                loopSource.outputAudioMixerGroup = AudioManager.MusicMixer?.Output;
                loopSource.loop = true;

                // Gives the intro length in seconds from its sample count and rate. For example,
                // 441000 samples at 44100 Hz give 10 s.
                var introLen = m_IntroClip.samples / (double)m_IntroClip.frequency;
                // The 0.1 s lead leaves time for both PlayScheduled calls before the start time
                // arrives. The loop then starts at dspTime + 0.1 + intro length.
                var introTime = AudioSettings.dspTime + 0.1f;
                var loopTime = introTime + introLen;

                introSource.PlayScheduled(introTime);
                loopSource.PlayScheduled(loopTime);
            }
        }

        /// <summary>
        /// The loop source keeps playing on its own, so there is nothing to adjust each frame.
        /// </summary>
        public override void UpdateSources(IReadOnlyList<AudioSource> sources, bool isPlaying) {
            
        }
    }
}
