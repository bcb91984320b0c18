/*
 * Plays one named action of the UIAnimations on this object, optionally at Start and on each
 * enable, and reports how long that action lasts. Both hooks call Play, so if both are set to Play
 * the action fires twice on first activation, because Unity runs OnEnable before Start.
 */
using Fentafen.Audio;
using UnityEngine;
using UnityEngine.UI;

namespace UI {

	[RequireComponent (typeof (UIAnimations))]
	public class UIActionable : MonoBehaviour {

		#region Properties

		private enum InitialStates {
			DoNothing,
			Play,
		}

		#endregion

		#region Variables

		[SerializeField] private string m_AnimID = "Action";

		[SerializeField] private InitialStates m_StartAction;
		[SerializeField] private InitialStates m_OnEnableAction;

		private UIAnimations m_Animations;

		#endregion

		#region MonoBehaviour

		protected void Start () {
			switch (m_StartAction) {
				case InitialStates.Play:
					Play (false);
					break;
			}
		}

		protected void OnEnable () {
			switch (m_OnEnableAction) {
				case InitialStates.Play:
					Play (false);
					break;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// The longest effect duration of the action, or 0 when no UIAnimations is found or the ID
		/// matches no action.
		/// </summary>
		public float Duration {
			get => Animations.Ref ()?.GetActionDuration (m_AnimID) ?? 0f;
		}

		public void Play (bool immediate = false) {
			Animations.Ref ()?.PlayAction (m_AnimID, immediate);
		}

		private UIAnimations Animations {
			get => m_Animations = m_Animations != null ? m_Animations : GetComponent<UIAnimations> ();
		}
		#endregion
	}
}
