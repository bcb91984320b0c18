/*
 * Abstract ScriptableObject for a music asset: subclasses report how many AudioSource voices they
 * need, configure them in InitSources and adjust them each frame in UpdateSources.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Fentafen.Audio {
    public abstract class BaseMusicTrack : ScriptableObject {
        public float Volume => m_Volume;
        public virtual bool Loop => false;
        public abstract int NumVoices { get; }

        [SerializeField, Range(0, 1)] private float m_Volume = 1f;

        /// <summary>
        /// Hands this asset to the shared music manager, which queues it for the next frame.
        /// </summary>
        public void Play() => AudioManager.Music.Play(this);

        public abstract void InitSources(IReadOnlyList<AudioSource> sources);
        public abstract void UpdateSources(IReadOnlyList<AudioSource> sources, bool isPlaying);
    }
}
