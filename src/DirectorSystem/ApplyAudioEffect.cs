/*
 * Applies an audio effect for the given duration and finishes at once. When no effect is assigned,
 * it only logs "[None]" and stops.
 */
using UnityEngine;
using Fentafen.Audio;

namespace DirectorSystem
{
	[CreateDirectionMenu("Audio/Apply Audio Effect")]
	class ApplyAudioEffect : Direction
	{
		[SerializeField] private AudioEffect m_Effect;
		[SerializeField] private FloatRef m_Duration;

		public override void Start()
		{
			Debug.Log($"<color=magenta>[ApplyAudioEffect] Start: effect={(m_Effect.Ref()?.name ?? "[None]")}</color>");
			if (m_Effect != null)
			{
				m_Effect.Apply(m_Duration);
			}
			Stop();
		}
	}
}
