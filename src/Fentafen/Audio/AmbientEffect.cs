/*
 * Asset holding an ambient clip with its 0–1 volume and loop flag; Play hands the asset to the
 * shared ambient manager, which copies these values onto its audio source when it switches to this
 * effect.
 */
using UnityEngine;


namespace Fentafen.Audio
{
	[CreateAssetMenu(menuName = "Audio/Ambient Effect")]
	public class AmbientEffect : ScriptableObject
	{
		public AudioClip Clip
		{
			get { return m_Clip; }
		}

		public float Volume
		{
			get { return m_Volume; }
		}

		public bool Loop
		{
			get { return m_Loop; }
		}

		public void Play()
		{
			AudioManager.AmbientSfx.Play(this);
		}

		[SerializeField]
		private AudioClip m_Clip;
		[SerializeField, Range(0, 1)]
		private float m_Volume;
		[SerializeField]
		private bool m_Loop;
	}
}
