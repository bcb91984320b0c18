/*
 * Plays a layered track with one AudioSource per voice, all started together. A voice is heard
 * only while the manager's Intensity reaches its threshold. Otherwise it is held at zero.
 * InitSources sets each voice's starting volume at once. UpdateSources then moves each volume
 * toward its target every frame. Sources are not set to loop, so when Loop is on, the manager
 * restarts the whole set after every voice has ended.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Fentafen.Audio {
    /// <summary>
    /// A music track that fades in voices based upon the intensity value (layered).
    /// </summary>
    [CreateAssetMenu(menuName = "Audio/Music Track - Intensity")]
    public class IntensityMusicTrack : BaseMusicTrack {
        [System.Serializable]
        private struct VoiceData {
            public AudioClip Clip;
            [Range(0, 1)] public float Volume;
            /// <summary>
            /// The voice is audible while Intensity is greater than or equal to this value, so a
            /// threshold of 0 always plays.
            /// </summary>
            [Range(0, 1)] public float IntensityThreshold;
        }

        [SerializeField] private bool m_Loop;
        [SerializeField] private List<VoiceData> m_Voices = new();

        public override bool Loop => m_Loop;
        public override int NumVoices => m_Voices.Count;

        public override void InitSources(IReadOnlyList<AudioSource> sources) {
            // Indexes sources by voice number; this relies on the manager having grown its pool to
            // at least NumVoices.
            for (int i = 0; i < NumVoices; i++) {
                var voiceData = m_Voices[i];
                var source = sources[i];
                // The start applies no fade, so a layer above the threshold starts at full level
                // on the first frame.
                var volume = AudioManager.Music.Intensity >= voiceData.IntensityThreshold ? Volume : 0;

                source.clip = voiceData.Clip;
                source.volume = volume * voiceData.Volume;
                source.outputAudioMixerGroup = AudioManager.MusicMixer?.Output;
                source.loop = false;
                source.Play();
            }
        }

        public override void UpdateSources(IReadOnlyList<AudioSource> sources, bool isPlaying) {
            for (int i = 0; i < NumVoices; i++) {
                var voiceData = m_Voices[i];
                var source = sources[i];
                // Target equals the track Volume times the voice Volume, or 0. For example, Volume
                // 0.8, voice 0.5 and threshold 0.6 at intensity 0.7 give 0.4. If intensity drops
                // to 0.5, the volume falls at one unit per second and reaches 0 after 0.4 s.
                var volume = AudioManager.Music.Intensity >= voiceData.IntensityThreshold ? Volume * voiceData.Volume : 0;

                if (!Mathf.Approximately(source.volume, volume)) {
                    // Time.deltaTime is the frame time, so this step moves the volume gradually
                    // and the change fades in over several frames.
                    source.volume = Mathf.MoveTowards(source.volume, volume, Time.deltaTime);
                }
            }
        }
    }
}
