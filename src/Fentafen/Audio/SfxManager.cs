/*
 * Plays sound effects through a pool of up to 32 AudioSource components added to this GameObject.
 * Each call hands back an integer voice ID that callers use to stop, fade, re-pan or query the
 * sound. Play and Test_Play take a source from the pool, set its mixer group, clip, volume, pitch
 * and stereo pan from the effect, and record a Voice under a fresh ID. A watchdog coroutine
 * started in OnEnable scans the voices and returns stopped sources to the pool. Voices are removed
 * only there, so a stopped voice keeps its ID until the next scan.
 */
using DG.Tweening;
using MyBox;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

namespace Fentafen.Audio
{
    public class SfxManager : MonoBehaviour, ISfxManager
    {
        //--------------------------------------------------
        protected void OnEnable()
        {
            // The watchdog is where finished voices are released, so their sources do not return
            // to the pool while the component is disabled.
            StartCoroutine(Watchdog_Coroutine());
        }

        //--------------------------------------------------
        protected void OnDisable()
        {
            StopAllCoroutines();

            // Every created source is stopped, idle or not. The voices stay recorded, and after
            // re-enabling, the watchdog recycles them because they are no longer playing.
            foreach (var audioSource in m_AllSources)
            {
                audioSource.Ref()?.Stop();
            }
        }

        //--------------------------------------------------
        [Serializable]
        private struct Voice
        {
            /// <summary>
            /// Volume and Pitch hold the effect's randomized values without the per-call volume
            /// multiplier, so SetVolume and GetVolume work with that multiplier alone.
            /// </summary>
            public int ID;
            public AudioSource Source;
            public SoundEffect Effect;
            public AudioClip Clip;
            public float Volume;
            public float Pitch;
        }

        //--------------------------------------------------
        private const int ms_MaxSources = 32;
        /// <summary>
        /// Every source this component has created; its count caps creation at ms_MaxSources.
        /// </summary>
        private readonly HashSet<AudioSource> m_AllSources = new HashSet<AudioSource>();
        /// <summary>
        /// Idle sources ready for reuse, filled by RecycleSource and drained first by
        /// GetAvailableSource.
        /// </summary>
        private readonly Queue<AudioSource> m_AvailableSources = new Queue<AudioSource>();
        /// <summary>
        /// Starts at 1 because 0 is what Play and Test_Play return when nothing plays.
        /// </summary>
        private int m_NextVoiceID = 1;
        private readonly Dictionary<int, Voice> m_Voices = new Dictionary<int, Voice>();

        private float? m_DebugPan;
        public float? DebugPan
        {
            get => m_DebugPan;
            // Setting a value forces that pan on every current voice. Setting null centres them at
            // 0 instead of restoring their positional pan, while later plays and SetPosition go
            // back to GetPan.
            set
            {
                m_DebugPan = value;

                foreach (var voice in m_Voices.Values)
                {
                    if (voice.Source != null)
                    {
                        voice.Source.panStereo = m_DebugPan ?? 0F;
                    }
                }
            }
        }

        // Properties
        public int NumVoices => m_Voices.Count;
        /// <summary>
        /// This is a lazy view of the live dictionary, so finish enumerating before anything adds
        /// or removes a voice, since Dictionary throws when changed during enumeration.
        /// </summary>
        public IEnumerable<int> AllVoiceIDs => m_Voices.Keys;

        /// <summary>
        /// Play a sound effect with optional source location (for spatial audio).
        /// OPTIONAL: location - if we need to have sounds that aren't spatially playing, or stereo - but we still listen to the settings set from Test_Play()
        /// </summary>
        public int Play(SoundEffect effect, Vector3? location, bool loop = false, float volume = 1F, float? delay = null)
        {
            // A null effect yields 0, the no-voice ID.
            if (effect == null)
                return 0;

            // Don't play more if it's over the max
            if (effect.MaxVoices > 0)
            {
                // Counts only voices of this effect whose source is still playing. With MaxVoices
                // 2 and two such voices, a third call returns 0. MaxVoices 0 means no limit.
                int matchCount = 0;

                foreach (var i in m_Voices.Values)
                {
                    if (i.Source.isPlaying && i.Effect == effect)
                    {
                        matchCount++;

                        if (matchCount >= effect.MaxVoices)
                            return 0;
                    }
                }
            }

            var source = GetAvailableSource();
            // The source is null when all ms_MaxSources sources are busy, and the call then
            // returns 0.
            if (source != null)
            {
                if (effect.GetRandomClip(out var clip, out float fvol, out float pitch))
                {
                    int voiceID = m_NextVoiceID++;

                    var voice = new Voice
                    {
                        ID = voiceID,
                        Source = source,
                        Effect = effect,
                        Clip = clip,
                        Volume = fvol,
                        Pitch = pitch,
                    };

                    source.outputAudioMixerGroup = GetMixerGroup(effect);
                    source.clip = clip;
                    // The per-call volume scales the effect's random volume: fvol 0.8 with volume
                    // 0.5 gives 0.4, and only the 0.8 is stored in the voice.
                    source.volume = fvol * volume;
                    source.pitch = pitch;
                    // DebugPan, when set, overrides positional panning.
                    source.panStereo = m_DebugPan ?? GetPan(effect, location);

                    source.loop = loop;

                    // The ID is fresh, so this never overwrites another voice. A null, zero or
                    // negative delay falls through to an immediate Play.
                    m_Voices[voice.ID] = voice;

                    // Delayed?
                    if (delay.GetValueOrDefault() > 0F)
                        source.PlayDelayed(delay.Value);
                    else
                        source.Play();

                    // If GetRandomClip fails the dequeued source is put back in the pool below.
                    return voice.ID;
                }

                RecycleSource(source);
            }

            return 0;
        }

        /// <summary>
        /// Test sounds - Allow to play a specific clip (clipID) with a specific SFX's config (mixer, max voices, etc.)
        /// Used mainly for sound design testing
        /// </summary>
        public int Test_Play(SoundEffect effect, int clipID, Vector3? location, bool loop = false)
        {
            if (effect == null)
                return 0;

            var source = GetAvailableSource();
            if (source != null)
            {
                // Uses the given clip index instead of the shuffled pick. Unlike Play, it skips
                // the MaxVoices limit, the volume multiplier and any delay. An out-of-range index
                // makes GetClip fail, and the source goes back to the pool.
                if (effect.GetClip(clipID, out var clip, out float fvol, out float pitch))
                {
                    int voiceID = m_NextVoiceID++;

                    var voice = new Voice
                    {
                        ID = voiceID,
                        Source = source,
                        Effect = effect,
                        Clip = clip,
                        Volume = fvol,
                        Pitch = pitch,
                    };

                    source.outputAudioMixerGroup = GetMixerGroup(effect);
                    source.clip = clip;
                    source.volume = fvol;
                    source.pitch = pitch;
                    source.panStereo = m_DebugPan ?? GetPan(effect, location);

                    source.loop = loop;

                    m_Voices[voice.ID] = voice;

                    // Play
                    source.Play();

                    return voice.ID;
                }

                RecycleSource(source);
            }

            return 0;
        }

        public void Stop(int voiceID, float fadeOutDuration = 0F)
        {
            if (m_Voices.TryGetValue(voiceID, out var voice))
            {
                var source = voice.Source;

                // Stopping does not remove the voice; the watchdog later finds the source idle and
                // recycles it.
                if (fadeOutDuration <= 0F)  // NOW
                {
                    source.Ref()?.Stop();
                }
                else    // Fade out over time
                {
                    // The tween drives the volume multiplier from its current value to 0 through
                    // GetVolume and SetVolume. The completion check stops nothing if the watchdog
                    // has already released the voice, whose source may by then serve another
                    // voice.
                    DG.Tweening.DOTween.To(() => GetVolume(voiceID), v => SetVolume(voiceID, v), 0F, fadeOutDuration).OnComplete(() => { if (m_Voices.ContainsKey(voiceID)) source.Ref()?.Stop(); });
                }
            }
        }

        public bool IsPlaying(int voiceID)
        {
            // Reports whether the voice is still recorded with a source. A voice stays recorded
            // until the watchdog finds it idle.
            if (m_Voices.TryGetValue(voiceID, out var voice) && voice.Source != null)
            {
                return true;
            }

            return false;
        }

        public void SetPosition(int voiceID, Vector3 location)
        {
            if (m_Voices.TryGetValue(voiceID, out var voice) && voice.Source != null)
            {
                // Only the stereo pan follows the new location, and with DebugPan set, the
                // location is ignored.
                voice.Source.panStereo = m_DebugPan ?? GetPan(voice.Effect, location);
            }
        }

        public void SetVolume(int voiceID, float volume)
        {
            if (m_Voices.TryGetValue(voiceID, out var voice) && voice.Source != null)
            {
                // The stored effect volume is reapplied, so volume replaces the multiplier given
                // to Play: stored 0.8 with volume 0.5 sets the source to 0.4.
                voice.Source.volume = volume * voice.Volume;
            }
        }

        public float GetVolume(int voiceID)
        {
            if (m_Voices.TryGetValue(voiceID, out var voice) && voice.Source != null)
            {
                // Inverts SetVolume: a source volume of 0.4 over a stored 0.8 gives 0.5. A stored
                // volume of 0 returns 0 instead of dividing by zero.
                return voice.Volume > 0F ? voice.Source.volume / voice.Volume : 0F;
            }

            return 0F;
        }

        public float GetPitch(int voiceID)
        {
            if (m_Voices.TryGetValue(voiceID, out var voice) && voice.Source != null)
            {
                // Returns the recorded random pitch, or 1 for an unknown voice.
                return voice.Pitch;
            }

            return 1F;
        }

        /// <summary>
        /// Returns an Enummerable that is the voices of a specified effect
        /// </summary>
        public IEnumerable<int> GetVoiceIDs(SoundEffect effect)
        {
            // Lazily yields matching IDs from the live dictionary, so the same rule as AllVoiceIDs
            // applies: finish enumerating before voices change.
            foreach (var pair in m_Voices)
            {
                int id = pair.Key;
                var voice = pair.Value;

                if (voice.Effect == effect)
                {
                    yield return id;
                }
            }
        }

        public bool TryGetVoiceDetails(int voiceID, out SoundEffect effect, out AudioSource source, out AudioClip clip)
        {
            if (m_Voices.TryGetValue(voiceID, out var voice) && voice.Source != null)
            {
                effect = voice.Effect;
                source = voice.Source;
                clip = voice.Clip;
                return true;
            }

            effect = null;
            source = null;
            clip = null;
            return false;
        }

        //--------------------------------------------------
        private AudioSource GetAvailableSource()
        {
            // Grab existing if available
            var source = m_AvailableSources.Any() ? m_AvailableSources.Dequeue() : null;

            // A pooled source is preferred. A new one is created only while below the cap;
            // otherwise null is returned.
            if (source == null && m_AllSources.Count < ms_MaxSources)
            {
                source = gameObject.AddComponent<AudioSource>();
                // Keeps the new source silent until Play has configured it.
                source.playOnAwake = false;
                m_AllSources.Add(source);
            }

            return source;
        }

        private void RecycleSource(AudioSource source)
        {
            if (source != null)
            {
                // Clearing the clip leaves the idle source without a reference to the old audio.
                source.Stop();
                source.clip = null;
                m_AvailableSources.Enqueue(source);
            }
        }

        /// <summary>
        /// Watchdog timer - check on voices and if still playing
        /// </summary>
        private IEnumerator Watchdog_Coroutine()
        {
            // A reused snapshot of the keys lets voices be removed during the pass without
            // changing a dictionary being enumerated.
            var voiceIDs = new List<int>();
            var wait = new WaitForSecondsRealtime(1F);

            while (true)
            {
                // With no voices, the check repeats every frame, so a new voice is picked up at
                // the next frame instead of after a one-second wait.
                if (!m_Voices.Any())
                {
                    yield return null;
                    continue;
                }

                voiceIDs.Clear();
                voiceIDs.AddRange(m_Voices.Keys);

                for (int i = 0; i < voiceIDs.Count; i++)
                {
                    int voiceID = voiceIDs[i];

                    if (m_Voices.TryGetValue(voiceID, out var voice))
                    {
                        var source = voice.Source;

                        if (source != null)
                        {
                            if (!source.isPlaying)
                            {
                                m_Voices.Remove(voiceID);
                                RecycleSource(source);
                            }
                        }
                    }

                    // Inspects one voice per frame to spread the cost: with 10 voices, a pass
                    // spans 10 frames and is followed by one unscaled second of waiting.
                    yield return null;
                }

                yield return wait;
            }
        }

        /// <summary>
        /// A Custom type with a mixer uses that mixer and a UI type uses the UI mixer. Everything
        /// else, including Custom without a mixer, uses the sfx mixer. Either AudioManager mixer
        /// may be absent, which gives null.
        /// </summary>
        private AudioMixerGroup GetMixerGroup(SoundEffect effect)
        {
            // Custom?
            if (effect.HasCustomMixer)
                return effect.CustomMixer;

            // UI?
            if (effect.IsUI)
                return AudioManager.UIMixer?.Output;

            // Default
            return AudioManager.SfxMixer?.Output;
        }

        /// <summary>
        /// Stereo pan from the position's place across the camera view
        /// </summary>
        private float GetPan(SoundEffect effect, Vector3? pos)
        {
            // Only the x coordinate is used. Non-positional effects, or calls with a null
            // location, stay centred.
            if (effect.IsPositional && pos != null)
            {
                // Pan
                var cam = Camera.main;
                // Treats the main camera as orthographic, with width = orthographicSize × 2 ×
                // aspect. For example, size 5, aspect 1.6 and camera x 0 give a width of 16 and
                // edges at −8 and 8. An x of 4 maps to 0.75, which is a pan of 0.5. InverseLerp
                // clamps, so positions past an edge pan fully.
                float viewWidth = cam.orthographicSize * 2F * cam.aspect;
                float min = cam.transform.position.x - viewWidth / 2F;
                float max = min + viewWidth;
                float p = Mathf.InverseLerp(min, max, pos.Value.x);
                return Mathf.Lerp(-1F, 1F, p);
            }

            //	No pan
            else
            {
                return 0F;
            }
        }

        //--------------------------------------------------
        [Conditional("LOGGING")]
        private static void Log(string text)
        {
            // Conditional removes calls to this method at compile time unless LOGGING is defined.
            UnityEngine.Debug.Log("<color=magenta>[SfxManager] " + text + "</color>");
        }

        [Conditional("VERBOSE")]
        private static void LogVerbose(string text)
        {
        }
    }
}
