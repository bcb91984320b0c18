/*
 * Handles a cancel, either from the event system's cancel input on the selected object or from
 * Cancel(). It plays a sound, may ask UIScreenManager to go back, plays the cancelled action on
 * this object's UIAnimations and then raises Cancelled. Nothing happens unless InteractableHelper
 * reports the object as interactable.
 */
using System.Diagnostics;
using Fentafen.Audio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI {
	public class UICancellable : MonoBehaviour, ICancelHandler {

		#region Variables

		[Header ("Settings")]
		[SerializeField] private bool m_GoBack;

		[Header ("Animations")]
		[SerializeField] private string m_CancelledAnimID = "Cancelled";

		[Header ("Sfx")]
		[SerializeField] private SoundEffect m_CancelSfx;

		[Header ("Events")]
		[SerializeField] private UnityEvent m_Cancelled = new UnityEvent ();

		private UIAnimations m_Animations;
		#endregion

		#region MonoBehaviour

		public void OnCancel (BaseEventData eventData) {
			PerformCancel ();
		}

		#endregion

		#region Methods

		public bool IsGoBack {
			get => m_GoBack;
			set => m_GoBack = value;
		}

		public void Cancel () {
			PerformCancel ();
		}

		public UnityEvent Cancelled {
			get => m_Cancelled;
		}

		private UIAnimations Animations {
			get => m_Animations = m_Animations != null ? m_Animations : GetComponent<UIAnimations> ();
		}

		private void PerformCancel () {
			if (InteractableHelper.IsInteractable (gameObject)) {
				m_CancelSfx.Ref ()?.Play ();
				if (m_GoBack) {
					UIScreenManager.Instance.Ref ()?.GoBack ();
				}
				Animations.Ref ()?.PlayAction (m_CancelledAnimID);
				// The event is raised last, after the sound, the navigation and the animation have
				// started.
				m_Cancelled.Invoke ();
			}
		}

		[Conditional ("VERBOSE")]
		private void Log (string text) {
			UnityEngine.Debug.Log ($"[{nameof (UICancellable)}] {text}", this);
		}

		private void LogError (string text) {
			UnityEngine.Debug.LogError ($"[{nameof (UICancellable)}] {text}", this);
		}

		#endregion
	}
}
