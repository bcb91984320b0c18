/*
 * Turns pointer clicks, submit input and Click() calls into sounds, animation actions and events.
 * Each click first plays the sound and action for its source (pointer or submit), then the common
 * Clicked ones. Only once all of that has started are the matching events raised, in the same
 * order, with Clicked last. Everything is skipped unless InteractableHelper reports the object as
 * interactable.
 */
using System.Diagnostics;
using Fentafen.Audio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI {
	public class UIClickable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, ISubmitHandler {

		#region Variables

		[Header ("Animations")]
		[SerializeField] private string m_PointerClickedAnimID = "PointerClicked";
		[SerializeField] private string m_SubmittedAnimID = "Submitted";
		[SerializeField] private string m_ClickedAnimID = "Clicked";

		[Header ("Sfx")]
		[SerializeField] private SoundEffect m_PointerClickedSfx;
		[SerializeField] private SoundEffect m_SubmittedSfx;
		[SerializeField] private SoundEffect m_ClickedSfx;

		[Header ("Events")]
		[SerializeField] private UnityEvent m_PointerClicked = new UnityEvent ();
		[SerializeField] private UnityEvent m_Submitted = new UnityEvent ();
		[SerializeField] private UnityEvent m_Clicked = new UnityEvent ();

		private UIAnimations m_Animations;
		#endregion

		#region MonoBehaviour

		void IPointerDownHandler.OnPointerDown (PointerEventData eventData) {
		}

		void IPointerUpHandler.OnPointerUp (PointerEventData eventData) {
		}

		void IPointerClickHandler.OnPointerClick (PointerEventData eventData) {
			PerformClick (true, false);
		}

		void ISubmitHandler.OnSubmit (BaseEventData eventData) {
			PerformClick (false, true);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Lets code simulate a click. With both flags false, only the Clicked sound, action and
		/// event fire; with both true, the pointer and submit versions fire as well.
		/// </summary>
		public void Click (bool isPointer = false, bool isSubmit = false) {
			PerformClick (isPointer, isSubmit);
		}

		public UnityEvent PointerClicked {
			get => m_PointerClicked;
		}

		public UnityEvent Submitted {
			get => m_Submitted;
		}

		public UnityEvent Clicked {
			get => m_Clicked;
		}

		private UIAnimations Animations {
			get => m_Animations = m_Animations != null ? m_Animations : GetComponent<UIAnimations> ();
		}

		private void PerformClick (bool isPointer, bool isSubmitted) {
			if (InteractableHelper.IsInteractable (gameObject)) {
				// Fetched once so the three actions below share one lookup.
				var animations = Animations;
				if (isPointer) {
					m_PointerClickedSfx.Ref ()?.Play ();
					animations.Ref ()?.PlayAction (m_PointerClickedAnimID);
				}
				if (isSubmitted) {
					m_SubmittedSfx.Ref ()?.Play ();
					animations.Ref ()?.PlayAction (m_SubmittedAnimID);
				}
				m_ClickedSfx.Ref ()?.Play ();
				animations.Ref ()?.PlayAction (m_ClickedAnimID);

				// A pointer click raises PointerClicked and then Clicked; a submit raises
				// Submitted and then Clicked.
				if (isPointer) {
					m_PointerClicked.Invoke ();
				}
				if (isSubmitted) {
					m_Submitted.Invoke ();
				}
				m_Clicked.Invoke ();
			}
		}

		/// <summary>
		/// Log exists only in builds that define LOGGING, and LogVerbose only in builds that define
		/// VERBOSE.
		/// </summary>
		[Conditional ("LOGGING")]
		private void Log (string text) {
			UnityEngine.Debug.Log ($"[{nameof (UIClickable)}:{name}] {text}", this);
		}

		[Conditional ("VERBOSE")]
		private void LogVerbose (string text) {
			UnityEngine.Debug.Log ($"[{nameof (UIClickable)}:{name}] {text}", this);
		}
		#endregion
	}
}
