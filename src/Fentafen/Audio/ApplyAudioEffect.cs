/*
 * Each time the component is enabled, applies every listed audio effect over the same duration and
 * skips null entries.
 */
using System.Collections.Generic;

using UnityEngine;


namespace Fentafen.Audio
{
	public class ApplyAudioEffect : MonoBehaviour
	{
		protected void OnEnable()
		{
			foreach (AudioEffect effect in m_Effects)
			{
				ObjectExtensions.Ref(effect)?.Apply(m_Duration);
			}
		}

		[SerializeField]
		private List<AudioEffect> m_Effects;
		[SerializeField]
		private float m_Duration = 1.0f;
	}
}
