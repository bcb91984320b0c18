/*
 * Plays BaseMusicTrack assets on a pool of AudioSource components on this GameObject, which only
 * grows. Play and Stop only store a Request. The next Update consumes it, so the last call in a
 * frame wins, and starts a fade tween on the music mixer. The Stopping and Switching states wait
 * until the mixer's fade reaches -80 dB before stopping voices or setting up the next track, which
 * then fades back in. While Playing, the current track updates its sources each frame. Once every
 * voice is silent, the track is replaced, restarted or stopped.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;

namespace Fentafen.Audio {
    /// <summary>
    /// A component that plays music.
    /// </summary>
    public class MusicManager : MonoBehaviour, IMusicManager {
        /// <summary>
        /// This is a pending command. A null Track means stop.
        /// </summary>
        private class Request {
            public BaseMusicTrack Track { get; set; }
            public float FadeOutDuration { get; set; }
        }

        private enum States {
            Stopped,
            Playing,
            Stopping,
            Switching,
        }

        /// <summary>
        /// Used whenever a caller passes no fade-out duration. Fade-ins always use
        /// m_FadeInDuration.
        /// </summary>
        [SerializeField, Min(0)] private float m_FadeOutDuration = 1;
        [SerializeField, Min(0)] private float m_FadeInDuration;
        private Request m_Request;
        private States m_State;
        private BaseMusicTrack m_CurrentTrack;
        private BaseMusicTrack m_NextTrack;
        private readonly List<AudioSource> m_Voices = new();

        private float m_Intensity;
        private float? m_DebugPan;

        protected void Update() {
            // If the application is not focused, and not background running, then no music.
            if (!Application.isFocused && !Application.runInBackground) {
                return;
            }

            // Check if there is a request being made.
            if (m_Request is not null) {
                // Branches run in order. A stop wins first. A start from silence sets up voices at
                // once. A different track fades out before switching. A request for the current
                // track cancels a pending stop or switch by fading back in.
                if (m_Request.Track == null) {
                    m_State = States.Stopping;
                    AudioManager.MusicMixer.SetFade(0f, m_Request.FadeOutDuration);
                } else if (m_State == States.Stopped) {
                    SetupVoices(m_Request.Track);
                    m_State = States.Playing;
                    AudioManager.MusicMixer.SetFade(1f, m_FadeInDuration);
                } else if (m_CurrentTrack != m_Request.Track) {
                    m_State = States.Switching;
                    m_NextTrack = m_Request.Track;
                    AudioManager.MusicMixer.SetFade(0f, m_Request.FadeOutDuration);
                } else {
                    m_State = States.Playing;
                    m_NextTrack = null;
                    AudioManager.MusicMixer.SetFade(1f, m_FadeInDuration);
                }

                // The request is consumed here, so each request acts only once, even though state
                // handling continues every frame.
                m_Request = null;
            }

            // Read after any new fade tween has started. A mixer already at or below -80 dB lets
            // Stopping or Switching finish in this same frame.
            var isFaded = AudioManager.MusicMixer.FadeDb <= -80;

            void HandlePlaying() {
                // The track keeps updating only while at least one voice is still sounding.
                if (m_Voices.Any(s => s.isPlaying)) {
                    m_CurrentTrack.Ref()?.UpdateSources(m_Voices, true);
                } else if (m_NextTrack != null) {
                    SetupVoices(m_NextTrack);
                    AudioManager.MusicMixer.SetFade(1f, m_FadeInDuration);
                } else if (m_CurrentTrack.Loop) {
                    SetupVoices(m_CurrentTrack);
                } else {
                    // m_CurrentTrack is kept here, so Current still reports the finished track.
                    StopVoices();
                    m_State = States.Stopped;
                }
            }

            void HandleStopping() {
                if (isFaded) {
                    StopVoices();
                    m_CurrentTrack = null;
                    m_NextTrack = null;
                    m_State = States.Stopped;
                } else {
                    // While fading out, the track can still adjust its sources, but it is told it
                    // is not playing.
                    m_CurrentTrack.Ref()?.UpdateSources(m_Voices, false);
                }
            }

            void HandleSwitching() {
                // Nothing is updated during a switch until the fade-out completes. Then the next
                // track replaces the voices and fades in.
                if (isFaded) {
                    SetupVoices(m_NextTrack);
                    m_State = States.Playing;
                    AudioManager.MusicMixer.SetFade(1f, m_FadeInDuration);
                }
            }



            // Handle any state-specific timed behaviours.
            if (m_State == States.Playing) {
                HandlePlaying();
            } else if (m_State == States.Stopping) {
                HandleStopping();
            } else if (m_State == States.Switching) {
                HandleSwitching();
            }
        }

        // INTERFACE: IMusicManager

        /// <summary>
        /// Whether this manager is currently playing music.
        /// </summary>
        public bool IsPlaying => m_State != States.Stopped;
        /// <summary>
        /// The currently playing track.
        /// </summary>
        public BaseMusicTrack Current => m_CurrentTrack;
        /// <summary>
        /// The intensity level (0 to 1) used by layered tracks.
        /// </summary>
        public float Intensity {
            get => m_Intensity;
            // Out-of-range values are clamped. For example, 1.4 becomes 1 and -0.2 becomes 0.
            set => m_Intensity = Mathf.Clamp01(value);
        }

        public float? DebugPan {
            get => m_DebugPan;
            set {
                m_DebugPan = value;
                // Applies only to voices that exist now. A null value resets them to centre (0).
                foreach (var source in m_Voices) {
                    if (source != null) {
                        source.panStereo = m_DebugPan ?? 0f;
                    }
                }
            }
        }

        /// <summary>
        /// Counts pooled sources, not the current track's voices. The pool never shrinks, so this
        /// can exceed the current track's NumVoices.
        /// </summary>
        public int NumVoices => m_Voices.Count;

        public void Play(BaseMusicTrack track, float? fadeOutDuration = null) {
            // A null track or a track with no voices is treated as a stop request.
            if (track == null || track.NumVoices == 0) {
                Stop(fadeOutDuration);
            } else {
                m_Request = new Request { Track = track, FadeOutDuration = fadeOutDuration ?? m_FadeOutDuration };
            }
        }

        public void Stop(float? fadeOutDuration = null) {
            m_Request = new Request { Track = null, FadeOutDuration = fadeOutDuration ?? m_FadeOutDuration };
        }

        public bool TryGetVoiceDetails(int voiceID, out BaseMusicTrack track, out AudioSource source) {
            // ElementAtOrDefault gives null for any index outside the pool, including negative
            // ones, so the method returns false instead of throwing.
            var sourceResult = m_Voices.ElementAtOrDefault(voiceID);
            if (sourceResult != null) {
                track = m_CurrentTrack;
                source = sourceResult;
                return true;
            } else {
                track = null;
                source = null;
                return false;
            }
        }

        // LOGIC

        private void SetupVoices(BaseMusicTrack track) {
            // The current track is set and the next track cleared before voices stop, so the
            // Playing handler sees the new track on later frames.
            m_CurrentTrack = track;
            m_NextTrack = null;

            StopVoices();

            if (track != null) {
                // Adds sources until the pool covers the track. For example, a pool of 1 and a
                // 3-voice track adds 2 sources.
                while (m_Voices.Count < track.NumVoices) {
                    var source = gameObject.AddComponent<AudioSource>();
                    source.playOnAwake = false;
                    // Music keeps playing while AudioListener.pause is set.
                    source.ignoreListenerPause = true;

                    m_Voices.Add(source);
                }

                // The whole pool is passed. Extra sources beyond the track's needs stay stopped
                // with no clip.
                track.InitSources(m_Voices);
            }
        }

        private void StopVoices() {
            foreach (var source in m_Voices) {
                // Destroyed components compare equal to null in Unity, so they are skipped.
                if (source != null) {
                    source.Stop();
                    source.clip = null;
                }
            }
        }

        // LOGGING

        [Conditional("LOGGING")]
        private static void Log(string text) {
            // Because of the Conditional attribute, calls to Log only run in builds that define
            // LOGGING. The entry is prefixed with the frame number.
            UnityEngine.Debug.Log($"[{Time.frameCount}] <color=magenta>[MusicManager] {text}</color>");
        }

        [Conditional("VERBOSE")]
        private static void LogVerbose(string text) {

        }
    }
}
