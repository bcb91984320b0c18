/*
 * Describes one sound effect as an asset: its mixer route, whether it pans by position, an overall
 * volume, a cap on simultaneous voices, and a list of clips, each with volume and pitch ranges.
 * GetRandomClip draws clips in shuffled rounds so none repeats within a round. GetClip then rolls
 * a volume and pitch inside that clip's ranges. The Play overloads pass the asset to the audio
 * manager's sfx player and return its voice ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using MyBox;
using System.Linq;

namespace Fentafen.Audio
{
    /// <summary>
    /// SoundEffect: used as Scriptable Asset - to be played by optional Positional Emitter script (sound will emit from object location)
    /// </summary>
    [CreateAssetMenu(menuName = "Audio/Sound Effect")]
    public class SoundEffect : ScriptableObject
    {
        private enum Types
        {
            SoundEffect = 0,
            UI = 1,
            Custom = 2,
        }

        [SerializeField]
        private Types m_Type = Types.SoundEffect;

        /// <summary>
        /// If custom, SFX mixer
        /// </summary>
        [SerializeField]
        private AudioMixerGroup m_Mixer;

        [SerializeField]
        private bool m_IsPositional;    // Stereo panning based on object location (over 2D screen)

        [SerializeField, Range(0F, 1F)]
        private float m_Volume = 1F;

        /// <summary>
        /// In SfxManager.Play, 0 means no limit; any other value caps how many voices of this
        /// effect play at once.
        /// </summary>
        [SerializeField, Range(0, 32)]
        private int m_MaxVoices = 0;

        [Serializable]
        private class ClipData
        {
            public AudioClip m_Clip;

            [MinMaxSlider(0F, 2F)]
            public Vector2 m_VolumeRange = Vector2.one;

            [MinMaxSlider(0F, 2F)]
            public Vector2 m_PitchRange = Vector2.one;
        }

        [SerializeField]
        private List<ClipData> m_Clips = new List<ClipData>();

        /// <summary>
        /// Holds clip indices not yet drawn in the current round. It is not serialized and starts
        /// null, and it is shared by everything that plays this asset.
        /// </summary>
        private HashSet<int> m_AvailableClipIDs = null;

        // Properties

        public bool IsUI => m_Type == Types.UI;
        /// <summary>
        /// Needs both the Custom type and an assigned mixer, so Custom without a mixer takes
        /// SfxManager's default route.
        /// </summary>
        public bool HasCustomMixer => m_Type == Types.Custom && m_Mixer != null;
        public AudioMixerGroup CustomMixer => !HasCustomMixer ? null : m_Mixer;
        public bool IsPositional => m_IsPositional;
        public int MaxVoices => m_MaxVoices;

        //--------------------------------------------------
        public bool GetRandomClip(out AudioClip clip, out float volume, out float pitch)
        {
            int clipID = GetNextClipID();
            return GetClip(clipID, out clip, out volume, out pitch);
        }

        public bool GetClip(int clipID, out AudioClip clip, out float volume, out float pitch)
        {
            // ElementAtOrDefault yields null for an index outside the list, and for any index when
            // the list is empty, which leads to the error branch. A null m_Clip inside an entry
            // still returns true.
            var clipData = m_Clips.ElementAtOrDefault(clipID);

            if (clipData == null)
            {
                Debug.LogError($"[SoundEffect] Null clip: name={name} | index={clipID}", this);

                clip = null;
                volume = 0F;
                pitch = 0F;
                return false;
            }

            clip = clipData.m_Clip;
            // Random.Range with floats includes both ends: a range of 0.8–1.0 with m_Volume 0.5
            // gives 0.4–0.5. Pitch is not scaled by m_Volume.
            volume = UnityEngine.Random.Range(clipData.m_VolumeRange.x, clipData.m_VolumeRange.y) * m_Volume;
            pitch = UnityEngine.Random.Range(clipData.m_PitchRange.x, clipData.m_PitchRange.y);

            return true;
        }

        /// <summary>
        /// Play a sound effect with optional source location (for spatial audio)
        /// </summary>
        public int Play(bool loop = false, float volume = 1F, float? delay = null)
        {
            // Returns 0, meaning no voice, when AudioManager.Sfx is null or the player declines to
            // play.
            return AudioManager.Sfx?.Play(this, null, loop, volume, delay) ?? 0;
        }

        public int Play(Vector3? location, bool loop = false)
        {
            return AudioManager.Sfx?.Play(this, location, loop) ?? 0;
        }

        //--------------------------------------------------
        private int GetNextClipID()
        {
            // With 0 or 1 clips, index 0 is used every time, and with none, GetClip then fails.
            if (m_Clips.Count < 2)
                return 0;

            // Create randomized choices
            if (m_AvailableClipIDs == null)
            {
                m_AvailableClipIDs = new HashSet<int>();
            }

            // An emptied set starts a new round holding every index. With 3 clips, three calls
            // return 0, 1 and 2 in some order before the set refills.
            if (!m_AvailableClipIDs.Any())
            {
                for (int i = 0; i < m_Clips.Count; i++)
                {
                    m_AvailableClipIDs.Add(i);
                }
            }

            // Random.Range with ints excludes the upper bound, so the index stays within the set.
            int index = UnityEngine.Random.Range(0, m_AvailableClipIDs.Count);
            int clipID = m_AvailableClipIDs.ElementAtOrDefault(index);
            m_AvailableClipIDs.Remove(clipID);

            return clipID;
        }
    }
}
