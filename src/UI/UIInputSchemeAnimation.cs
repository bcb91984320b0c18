/*
 * Mirrors InputManager's active input scheme into UIAnimations states. There is one state each for
 * gamepad, mouse and touch, plus a pointer state shared by mouse and touch. The component
 * registers as a listener on enable and applies the states immediately at that point. Later
 * InputManager events replay them with normal transitions.
 */
using UnityEngine;

namespace UI
{
	[RequireComponent(typeof(UIAnimations))]
	public class UIInputSchemeAnimation : MonoBehaviour, IGameEventListener
	{
		[SerializeField]
		[Tooltip("Animation state to apply when using a gamepad.")]
		private string m_GamepadAnimID = "Input.Gamepad";

		[SerializeField]
		[Tooltip("Animation state to apply when using a mouse.")]
		private string m_MouseAnimID = "Input.Mouse";

		[SerializeField]
		[Tooltip("Animation state to apply when using a touchscreen.")]
		private string m_TouchAnimID = "Input.Touch";

		[SerializeField]
		[Tooltip("Animation state to apply when using an input scheme that uses a pointer (eg mouse or touch).")]
		private string m_PointerAnimID = "Input.Pointer";

		private UIAnimations m_Animations;

		protected void OnEnable()
		{
			InputManager.Instance.RegisterListener(this);

			// Immediate so the element shows the correct scheme at once on enable instead of
			// animating into it.
			PlayAnimations(true);
		}

		protected void OnDisable()
		{
			InputManager.Instance.UnregisterListener(this);
		}

		public void OnEventRaised(GameEvent raisedEvent)
		{
			if (raisedEvent == (GameEvent)InputManager.Instance)
				PlayAnimations();
		}

		/// <summary>
		/// Cached lazily; RequireComponent ensures a UIAnimations exists on this GameObject.
		/// </summary>
		private UIAnimations Animations => (m_Animations = (m_Animations != null) ? m_Animations : GetComponent<UIAnimations>());

		private void PlayAnimations(bool immediate = false)
		{
			InputManager.Scheme activeScheme = InputManager.Instance.ActiveScheme;

			bool isGamepad = (activeScheme == InputManager.Scheme.Gamepad);
			bool isMouse = (activeScheme == InputManager.Scheme.MouseAndKeyboard);
			bool isTouch = (activeScheme == InputManager.Scheme.Mobile);
			// Pointer overlaps mouse and touch, so two states can be on together;
			// MouseAndKeyboard, for example, sets both Mouse and Pointer.
			bool isPointer = (isMouse || isTouch);

			UIAnimations animations = Animations;

			void RemoveStateIfFalse(string animID, bool isApplied)
			{
				if (!isApplied)
					animations.SetState(animID, false, immediate);
			}

			void ApplyStateIfTrue(string animID, bool isApplied)
			{
				if (isApplied)
                    animations.SetState(animID, true, immediate);
			}

			// Every removal runs before any application. If two fields share one ID, say mouse and
			// pointer, then under Mobile the mouse removal clears it and the pointer application
			// sets it again, so the state ends on.
			if (animations != null)
			{
				RemoveStateIfFalse(m_GamepadAnimID, isGamepad);
				RemoveStateIfFalse(m_MouseAnimID, isMouse);
				RemoveStateIfFalse(m_TouchAnimID, isTouch);
				RemoveStateIfFalse(m_PointerAnimID, isPointer);

				ApplyStateIfTrue(m_GamepadAnimID, isGamepad);
                ApplyStateIfTrue(m_MouseAnimID, isMouse);
                ApplyStateIfTrue(m_TouchAnimID, isTouch);
                ApplyStateIfTrue(m_PointerAnimID, isPointer);
			}
		}
    }
}
