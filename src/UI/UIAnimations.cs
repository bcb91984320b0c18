/*
 * Holds inspector tables of named states and named actions and plays them as DOTween sequences.
 * Each state has an apply list and a remove list of effects; each action has one effect list.
 * Callers find an entry by ID through SetState, Apply, Remove or PlayAction; the first entry with
 * a matching ID wins, and an unknown or blank ID does nothing. Each entry keeps at most one live
 * sequence in a dictionary keyed by the entry object, and a new play kills the old sequence first.
 * The Get*Duration methods report the longest effect so callers can wait for it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DG.Tweening;
using UI.Animations;
using UnityEngine;
using UnityEngine.Serialization;

namespace UI {

	[DisallowMultipleComponent]
	public class UIAnimations : MonoBehaviour {

		#region Properties

		/// <summary>
		/// Data serialized under the field name m_Animations still loads into this field.
		/// </summary>
		[FormerlySerializedAs("m_Animations")]
		[SerializeField] private StateData[] m_States = new StateData[] {
			new StateData () { m_ID = "Shown" },
			new StateData () { m_ID = "Focused" },
			new StateData () { m_ID = "Disabled" },
			new StateData () { m_ID = "Selected" },
			new StateData () { m_ID = "Hovered" },
			new StateData () { m_ID = "Pressed" },
			new StateData () { m_ID = "Toggled" },
		};

		[SerializeField] private ActionData[] m_Actions = new ActionData[] {
			new ActionData () { m_ID = "Clicked" },
			new ActionData () { m_ID = "Cancelled" },
		};

		#endregion

		#region Variables

		/// <summary>
		/// Keyed by reference, since StateData does not override equality; each entry maps to the
		/// sequence last started for it.
		/// </summary>
		private readonly Dictionary<StateData, Sequence> m_StateSequences = new Dictionary<StateData, Sequence> ();
		private readonly Dictionary<ActionData, Sequence> m_ActionSequences = new Dictionary<ActionData, Sequence> ();

		#endregion

		#region MonoBehaviour 

		#endregion

		#region Methods

		public float GetApplyDuration (string animID) {
			var anim = m_States.FirstOrDefault (a => a.m_ID == animID);
			if (anim == null) {
				return 0f;
			}
			return GetDuration (anim.m_Apply);
		}

		public float GetRemoveDuration (string animID) {
			var anim = m_States.FirstOrDefault (a => a.m_ID == animID);
			if (anim == null) {
				return 0f;
			}
			return GetDuration (anim.m_Remove);
		}

		public float GetActionDuration (string animID) {
			var anim = m_Actions.FirstOrDefault (a => a.m_ID == animID);
			if (anim == null) {
				return 0f;
			}
			return GetDuration (anim.m_Anim);
		}

		public void SetState (string animID, bool isApply, bool immediately = false, Action onComplete = null) {
			if (!string.IsNullOrWhiteSpace (animID)) {
				var anim = m_States.FirstOrDefault (a => a.m_ID == animID);
				if (anim == null) {
					return;
				}
				PlayStateAnim (anim, isApply, immediately, onComplete);
			}
		}

		public void Apply (string animID, bool immediately = false, Action onComplete = null) {
			SetState (animID, true, immediately, onComplete);
		}

		public void Remove (string animID, bool immediately = false, Action onComplete = null) {
			SetState (animID, false, immediately, onComplete);
		}

		public void PlayAction (string animID, bool immediately = false, Action onComplete = null) {
			if (!string.IsNullOrWhiteSpace (animID)) {
				var anim = m_Actions.FirstOrDefault (a => a.m_ID == animID);
				if (anim == null) {
					return;
				}
				PlayActionAnim (anim, immediately, onComplete);
			}
		}

		private void PlayStateAnim (StateData anim, bool isApply, bool immediately, Action onComplete) {
			Sequence sequence;
			if (m_StateSequences.TryGetValue (anim, out sequence)) {
				// Kill(false) stops the running sequence without jumping to its end, so that
				// sequence's pending onComplete never runs.
				sequence.Kill (false);
				sequence = null;
			}
			if (!immediately) {
				sequence = DOTween.Sequence ();
				// Independent update makes the sequence advance on unscaled time, so it keeps
				// playing while Time.timeScale is 0.
				sequence.SetUpdate (true);
				m_StateSequences[anim] = sequence;
			}
			UIAnimEffect[] effects = isApply ? anim.m_Apply : anim.m_Remove;
			float duration = 0f;
			foreach (UIAnimEffect effect in effects) {
				// In immediate mode the sequence passed here is null.
				effect.Play (sequence, this);
				duration = Mathf.Max (duration, effect.Duration);
			}
			if (immediately) {
				// Immediate plays finish synchronously, so onComplete runs before this method
				// returns.
				onComplete?.Invoke ();
				return;
			}
			// Fires when the longest effect ends: with effects of 0.2 s and 0.5 s, the callback
			// runs at 0.5 s.
			sequence.InsertCallback (duration, () => {
				onComplete?.Invoke ();
			});
		}

		private void PlayActionAnim (ActionData anim, bool immediately, Action onComplete) {
			Sequence sequence;
			if (m_ActionSequences.TryGetValue (anim, out sequence)) {
				sequence.Kill (false);
				sequence = null;
			}
			if (!immediately) {
				sequence = DOTween.Sequence ();
				sequence.SetUpdate (true);
				m_ActionSequences[anim] = sequence;
			}
			float duration = 0f;
			foreach (UIAnimEffect effect in anim.m_Anim) {
				effect.Play (sequence, this);
				duration = Mathf.Max (duration, effect.Duration);
			}
			if (immediately) {
				onComplete?.Invoke ();
				return;
			}
			sequence.InsertCallback (duration, () => {
				onComplete?.Invoke ();
			});
		}

		/// <summary>
		/// Returns 0 for an empty list, and negative durations never push the result below 0.
		/// </summary>
		private float GetDuration (IEnumerable<UIAnimEffect> effects) {
			float duration = 0f;
			foreach (UIAnimEffect effect in effects) {
				duration = Mathf.Max (duration, effect.Duration);
			}
			return duration;
		}

		#endregion

		#region Classes

		/// <summary>
		/// Calls to this method are removed at compile time unless the LOGGING symbol is defined.
		/// </summary>
		[Conditional ("LOGGING")]
		private void Log (string text) {
			UnityEngine.Debug.Log ($"[{nameof (UIAnimations)}:{name}] {text}", this);
		}

		[Conditional ("LOGGING")]
		private void LogWarning (string text) {
			UnityEngine.Debug.LogWarning ($"[{nameof (UIAnimations)}:{name}] {text}", this);
		}

		[Serializable]
		private class StateData {
			public string m_ID;

			public UIAnimEffect[] m_Apply;

			public UIAnimEffect[] m_Remove;
		}

		[Serializable]
		private class ActionData {
			public string m_ID;

			public UIAnimEffect[] m_Anim;
		}

		#endregion
	}
}
