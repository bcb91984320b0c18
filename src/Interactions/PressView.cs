/*
 * Animates an interaction prompt: a root group that fades and scales in and out, a container that
 * pulses while active, a hover highlight, a short flash on each press, and a gamepad button icon.
 * Activated and Deactivated drive the root group. StateChanged compares the interaction's IsDown
 * and IsOver with local copies, so it animates only when they change. OnEnable and
 * InputSchemeUpdate refresh the icon. Each animated group has its own Sequence field, and the old
 * sequence is killed before a new one is stored, so two of these tweens never drive the same group
 * at once.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Interactions
{
	internal class PressView : InteractionView
	{
		//--- Fields ---
		[Header( "Components" )]
		[SerializeField] private CanvasGroup	m_FadeCG;
		[SerializeField] private Transform		m_PulseContainer;

		[SerializeField] private CanvasGroup	m_HoverCG;

		[SerializeField] private Image			m_ControllerImage;

		[SerializeField] private CanvasGroup	m_PressedCG;

		[Header( "Settings" )]
		[SerializeField] private float			m_PulseScale;
		[SerializeField] private float			m_PulseRate;

		[SerializeField] private float			m_HoverPulseRate;

		private bool					m_IsHover;
		private bool					m_IsPressed;

		private bool					m_IsUsingController;

		private Sequence				m_ActivateTween;
		private Sequence				m_HoverTween;
		private Sequence				m_PressedTween;

		//--- InteractionView Implementation ---
		protected override void Awake()
		{
			base.Awake();

			// Setup initial values
			Immediate( m_FadeCG, 0.0f, 0.0f );
			// Both groups start hidden at zero scale, so nothing shows until Activated fades the
			// root group in.
			Immediate( m_HoverCG, 0.0f, 0.0f );
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			m_IsUsingController = ( InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad );
			SyncControllerIcon();
		}

		protected override void Update()
		{
			base.Update();

			if( IsActive && m_PulseContainer != null )
			{
				float pulseRate = ( m_IsHover ?
					m_HoverPulseRate : m_PulseRate );
				// Time.time gives a shared phase, so the pulse does not restart on activation;
				// with m_PulseScale 0.1 the scale swings between 0.9 and 1.1, at pulseRate radians
				// per second.
				float pulseScale = 1.0f + ( m_PulseScale * Mathf.Sin( pulseRate * Time.time ) );

				m_PulseContainer.transform.localScale = new Vector3( pulseScale, pulseScale, 1.0f );
			}
		}

		public override void Activated( InteractionController interaction )
		{
			base.Activated( interaction );

			// Reset state
			m_IsHover = false;
			// Clearing the flags makes the next StateChanged treat any current press or hover as a
			// fresh change.
			m_IsPressed = false;

			// Kill ongoing animations
			m_HoverTween?.Kill();
			// The hover tween is killed first; otherwise it would keep overwriting the snapped
			// alpha and scale.
			Immediate( m_HoverCG, 0.0f, 0.0f );

			SyncControllerIcon();

			// Animate
			m_ActivateTween?.Kill();
			m_ActivateTween = Animate( m_FadeCG, 1.0f, 1.0f, 0.2f );
		}

		public override void Deactivated()
		{
			base.Deactivated();

			// Animate
			m_ActivateTween?.Kill();
			m_ActivateTween = Animate( m_FadeCG, 0.0f, 0.0f, 0.2f );
		}

		public override void InputSchemeUpdate()
		{
			m_IsUsingController = ( InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad );
			SyncControllerIcon();
		}

		public override void StateChanged()
		{
			base.StateChanged();
			if( IsActive )
			{
				// Handle button pressed state
				if( m_IsPressed != Interaction.IsDown )
				{
					// Only the press edge flashes; a release just updates the flag.
					m_IsPressed = Interaction.IsDown;
					if( m_IsPressed )
					{
						// Animate
						m_PressedTween?.Kill();
						m_PressedTween = Flash( m_PressedCG, 1.0f, 1.0f, 0.2f );
					}
				}

				// Handle mouse hover state
				if( m_IsHover != Interaction.IsOver )
				{
					m_IsHover = Interaction.IsOver;

					// Animate
					m_HoverTween?.Kill();
					m_HoverTween = Animate( m_HoverCG, m_IsHover ? 1 : 0, m_IsHover ? 1 : 0, 0.2f );
				}
			}
		}

		//--- Methods ---
		private void SyncControllerIcon()
		{
			if( m_IsUsingController )
			{
				// Surface the icon
				var button = InputUIManager.GetButton(
					Interaction.Ref()?.GamepadButton ?? InputUIManager.Buttons.None );

				// The image is enabled only when a sprite came back for the interaction's button,
				// with None used when there is no interaction.
				m_ControllerImage.sprite = button;
				m_ControllerImage.enabled = ( button != null );
			}
			else
			{
				// Hide the icon
				m_ControllerImage.enabled = false;
				m_ControllerImage.sprite = null;
			}
		}

		private static void Immediate( CanvasGroup cg, float alpha, float scale )
		{
			if( cg != null )
			{
				cg.transform.localScale = new Vector3( scale, scale, 1.0f );
				cg.alpha = alpha;
			}
		}

		private static Sequence Animate( CanvasGroup cg, float alpha, float scale, float duration )
		{
			Sequence sequence = DOTween.Sequence();
			if( cg != null )
			{
				// Both tweens are inserted at time zero, so scale and fade run together; with a
				// null group an empty sequence is still returned, so callers can Kill it the same
				// way.
				sequence.Insert( 0.0f, cg.transform.DOScale( new Vector3( scale, scale, 1.0f ), duration ) );
				sequence.Insert( 0.0f, cg.DOFade( alpha, duration ) );
			}
			

			return sequence;
		}

		private static Sequence Flash( CanvasGroup cg, float alpha, float scale, float duration )
		{
			Sequence sequence = DOTween.Sequence();
			if( cg != null )
			{
				cg.transform.localScale = new Vector3( 0.0f, 0.0f, 1.0f );
				cg.alpha = 0.0f;

				sequence.Insert( 0.0f, cg.transform.DOScale( new Vector3( scale, scale, 1.0f ), duration ) );
				sequence.Insert( 0.0f, cg.DOFade( alpha, duration * 0.75f ) );
				// With duration 0.2 the group grows from zero to full scale over 0.2 s, fades in
				// over the first 0.15 s and fades out over the last 0.05 s.
				sequence.Insert( duration * 0.75f, cg.DOFade( 0.0f, duration * 0.25f ) );
			}
			return sequence;
		}
	}
}
