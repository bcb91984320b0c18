/*
 * Plays up to three named actions on a UIAnimations, one each for Start, OnEnable and OnDisable;
 * an empty or whitespace ID turns that hook off.
 */
using Fentafen.Audio;
using UnityEngine;
using UnityEngine.UI;

namespace UI {

	public class UIAnimationTrigger : MonoBehaviour {

		#region Variables

		/// <summary>
		/// May point at a UIAnimations on another object; if left empty, the Animations property
		/// falls back to this object's component and keeps it.
		/// </summary>
		[SerializeField] private UIAnimations m_Animations;

		[SerializeField] private string m_StartAnimID = "Start";
		[SerializeField] private string m_OnEnableAnimaID = "OnEnable";
		[SerializeField] private string m_OnDisableAnimaID = "OnDisabled";

		#endregion

		#region MonoBehaviour

		protected void Start () {
			if (!string.IsNullOrWhiteSpace (m_StartAnimID)) {
				Animations.Ref ()?.PlayAction (m_StartAnimID);
			}
		}

		protected void OnEnable () {
			if (!string.IsNullOrWhiteSpace (m_OnEnableAnimaID)) {
				Animations.Ref ()?.PlayAction (m_OnEnableAnimaID);
			}
		}

		protected void OnDisable () {
			if (!string.IsNullOrWhiteSpace (m_OnDisableAnimaID)) {
				Animations.Ref ()?.PlayAction (m_OnDisableAnimaID);
			}
		}

		#endregion

		#region Methods

		private UIAnimations Animations {
			// Unity's overloaded != treats a destroyed component as null, so the cached reference
			// is fetched again instead of being reused.
			get => m_Animations = m_Animations != null ? m_Animations : GetComponent<UIAnimations> ();
		}

		#endregion
	}
}
