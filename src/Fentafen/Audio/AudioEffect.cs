/*
 * Asset describing optional mixer changes; each value is reported only when its flag is set, and a
 * null value makes AudioManager.ApplyEffect leave that setting untouched.
 */
using UnityEngine;


namespace Fentafen.Audio
{
	[CreateAssetMenu(menuName = "Audio/Audio Effect")]
	public class AudioEffect : ScriptableObject
	{
		public float? MusicReverbDryMix
		{
			get { return m_HasMusicDryMix ? m_MusicDryMix : default(float?); }
		}

		public float? MusicReverbWetMix
		{
			get { return m_HasMusicWetMix ? m_MusicWetMix : default(float?); }
		}

		public float? AmbientLevel
		{
			get { return m_HasAmbientLevel ? m_AmbientLevel : default(float?); }
		}

		public void Apply(float duration)
		{
			ObjectExtensions.Ref(AudioManager.Instance)?.ApplyEffect(this, duration);
		}

		[SerializeField]
		private bool m_HasMusicDryMix;
		/// <summary>
		/// The dry and wet mixes are given in decibels, while the ambient level below is linear and
		/// is converted when it is applied.
		/// </summary>
		[SerializeField][Range(-80, 0)]
		private float m_MusicDryMix = 1.0f;
		[SerializeField]
		private bool m_HasMusicWetMix;
		[SerializeField][Range(-80, 0)]
		private float m_MusicWetMix = 1.0f;
		[SerializeField]
		private bool m_HasAmbientLevel;
		[SerializeField][Range(0, 1)]
		private float m_AmbientLevel = 1.0f;
	}
}
