/*
 * Wraps the ambient mixer group and tweens two of its values, a fade and a level, each in decibels
 * and each with its own tween handle; the linear setters convert their input through LinearToDb
 * first.
 */
using System;

using DG.Tweening;

using UnityEngine.Audio;
using SerializeField = UnityEngine.SerializeField;


namespace Fentafen.Audio
{
	[Serializable]
	public class AmbientSfxMixer : BaseMixer
	{
		public float Level
		{
			get { return AudioHelpers.DbToLinear(LevelDb); }
			set { LevelDb = AudioHelpers.LinearToDb(value); }
		}

		public float LevelDb
		{
			get { return GetFloat(m_LevelName, -80.0f); }
			set { SetFloat(m_LevelName, value); }
		}

		public void SetFade(float value, float duration)
		{
			// Example: 0.5 becomes about -6 dB, 1 becomes 0 dB, and 0 is clamped to -80 dB.
			SetFadeDb(AudioHelpers.LinearToDb(value), duration);
		}

		public void SetFadeDb(float value, float duration)
		{
			StartTween(value, duration, ref m_FadeTween, () => FadeDb, (float v) => FadeDb = v);
		}

		public void SetLevel(float value, float duration)
		{
			SetLevelDb(AudioHelpers.LinearToDb(value), duration);
		}

		public void SetLevelDb(float value, float duration)
		{
			StartTween(value, duration, ref m_LevelTween, () => LevelDb, (float v) => LevelDb = v);
		}

		protected override string VolumeName
		{
			get { return m_VolumeName; }
		}

		protected override string FadeName
		{
			get { return m_FadeName; }
		}

		/// <summary>
		/// These strings name the parameters that are read and written through the base mixer's
		/// accessors.
		/// </summary>
		[SerializeField]
		private string m_VolumeName = "Ambient.Volume";
		[SerializeField]
		private string m_FadeName = "Ambient.Fade";
		[SerializeField]
		private string m_LevelName = "Ambient.Level";

		private Tween m_FadeTween;
		private Tween m_LevelTween;
	}
}
