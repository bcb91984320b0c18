/*
 * Extends the press prompt with an image whose fill tracks the interaction's elapsed time as a 0
 * to 1 fraction.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Interactions
{
	internal class TimedPressView : PressView
	{
		//--- Fields ---
		[Header( "Components" )]
		[SerializeField] private Image			m_TimerImage;
		
		//--- InteractionView Implementation ---
		protected override void Update()
		{
			base.Update();

			if( IsActive && m_TimerImage != null )
			{
				float duration = Interaction.Duration;
				float time = Interaction.Time;
				// A duration of 2 and a time of 0.5 give 0.25; the result is clamped to 0 to 1,
				// and it is 0 when the duration is 0.
				float normalized = Mathf.InverseLerp( 0.0f, duration, time );

				m_TimerImage.fillAmount = normalized;
			}
		}
	}
}
