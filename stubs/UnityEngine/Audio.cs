// Stand-in for the Unity engine's audio: clips with a length, sources that keep play time on the engine loop
// (delays, schedules, looping, stopping at the clip's end; no sound is made), the DSP clock, and mixers whose
// exposed parameters are kept in a dictionary.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        AudioClip() { }
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        /// <summary>Makes a clip of <paramref name="lengthSamples"/> samples at <paramref name="frequency"/> Hz (host/ and tests make clips this way).</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("Length, channels and frequency must be positive.");
            return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
        }
    }

    public static class AudioSettings
    {
        /// <summary>The audio clock in seconds; it runs on unscaled time, as the frames step it.</summary>
        public static double dspTime => Time.realtimeSinceStartupAsDouble;
    }

    /// <summary>Plays a clip in the engine loop's time: <see cref="time"/> advances by the unscaled frame time times
    /// <see cref="pitch"/>, wraps when looping and stops at the clip's end otherwise.</summary>
    public sealed class AudioSource : Behaviour
    {
        static readonly List<AudioSource> active = new List<AudioSource>();
        static AudioSource() { EngineLoop.BeforeUpdate += Tick; }

        double startAt;
        bool playing;
        float playTime;

        public AudioClip clip { get; set; }
        public float volume { get => vol; set => vol = Mathf.Clamp01(value); }
        float vol = 1f;
        public float pitch { get; set; } = 1f;
        public float panStereo { get => pan; set => pan = Mathf.Clamp(value, -1f, 1f); }
        float pan;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerPause { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>True from Play (including a delay or schedule not yet reached) until Stop or the clip's end.</summary>
        public bool isPlaying => playing && clip != null;
        public float time => playTime;

        public void Play() => PlayScheduled(AudioSettings.dspTime);
        public void PlayDelayed(float delay) => PlayScheduled(AudioSettings.dspTime + Math.Max(0f, delay));
        public void PlayScheduled(double time)
        {
            if (clip == null || !isActiveAndEnabled) return;
            startAt = time;
            playTime = 0f;
            playing = true;
            if (!active.Contains(this)) active.Add(this);
        }

        public void Stop()
        {
            playing = false;
            playTime = 0f;
            active.Remove(this);
        }

        static void Tick()
        {
            double now = AudioSettings.dspTime;
            foreach (var s in active.ToArray())
            {
                if (s == null || s.clip == null || !s.isActiveAndEnabled) { s.playing = false; s.playTime = 0f; active.Remove(s); continue; }
                if (now <= s.startAt) continue;
                float step = (float)Math.Min(Time.unscaledDeltaTime, now - s.startAt) * s.pitch;
                float t = s.playTime + step, length = s.clip.length;
                if (t < length) s.playTime = t;
                else if (s.loop) s.playTime = length > 0f ? t % length : 0f;
                else s.Stop();
            }
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer asset: only its exposed parameters, by name (host/ and tests expose them in <see cref="exposedParameters"/>).</summary>
    public class AudioMixer : Object
    {
        public readonly Dictionary<string, float> exposedParameters = new Dictionary<string, float>();

        /// <summary>False when the parameter is not exposed.</summary>
        public bool SetFloat(string name, float value)
        {
            if (name == null || !exposedParameters.ContainsKey(name)) return false;
            exposedParameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            value = 0f;
            return name != null && exposedParameters.TryGetValue(name, out value);
        }
    }

    public class AudioMixerGroup : Object { }
}
