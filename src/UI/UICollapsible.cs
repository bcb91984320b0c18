/*
 * Expands or collapses a panel by driving a LayoutElement's preferred height between the header's
 * height and the header plus body, while fading a CanvasGroup over the body. The state comes from
 * IsExpanded, Collapse and Expand, the inspector buttons, or an optional UIToggleable whose
 * changes it follows. In play mode changes are tweened; in edit mode Update reapplies the current
 * state every frame with no tween.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI {

	[RequireComponent (typeof (LayoutElement))]
	[ExecuteInEditMode]
	public class UICollapsible : MonoBehaviour {

		#region Variables

		[InspectorButton (nameof (Collapse), typeof (UICollapsible))]
		[InspectorButton (nameof (Expand), typeof (UICollapsible))]
		[SerializeField] private bool m_IsExpanded;
		[SerializeField] private LayoutElement m_LayoutElement;

		[SerializeField] private RectTransform m_HeaderPanel;
		[SerializeField] private RectTransform m_CollapsiblePanel;
		[SerializeField] private CanvasGroup m_CollapsibleCG;

		[SerializeField] private Transform m_ItemsContainer;

		[SerializeField] private UIToggleable m_Toggle;

		private Sequence m_Tween;

		#endregion

		#region MonoBehaviour

		/// <summary>
		/// Takes its starting state from the toggle and applies it at once, then applies it again
		/// one frame later so the panel heights are read again after that frame.
		/// </summary>
		protected IEnumerator Start () {
			if (m_Toggle != null) {
				m_Toggle.IsToggledChanged.AddListener (Toggle_ValueChanged);
				m_IsExpanded = m_Toggle.IsToggled;
			}
			Perform (true);
			yield return null;
			Perform (true);
		}

		protected void OnDestroy () {
			if (m_Toggle != null) {
				m_Toggle.IsToggledChanged.RemoveListener (Toggle_ValueChanged);
			}
		}

		protected void Update () {
			if (!Application.isPlaying) {
				Perform (true);
			}
		}

		#endregion

		#region Methods

		public bool IsExpanded {
			get => m_IsExpanded;
			set {
				if (m_IsExpanded != value) {
					m_IsExpanded = value;
					Perform ();
				}
			}
		}

		public Transform ItemsContainer {
			get => m_ItemsContainer;
		}

		public void Collapse () {
			if (m_IsExpanded) {
				m_IsExpanded = false;
				Perform ();
			}
		}

		public void Expand () {
			if (!m_IsExpanded) {
				m_IsExpanded = true;
				Perform ();
			}
		}

		private void Perform (bool immediately = false) {
			if (Application.isPlaying) {
				// Only one tween runs at a time: a new change kills the running tween midway, and
				// the new one starts from the current size and alpha.
				m_Tween?.Kill ();
				m_Tween = null;
			} else {
				immediately = true;
			}

			var isExpanded = m_IsExpanded;
			var alpha = m_IsExpanded ? 1f : 0f;
			var height = m_IsExpanded ? GetExpandedHeight () : GetCollapsedHeight ();
			// Width stays at the current preferred width, so the size tween changes only the
			// height.
			var size = new Vector2 (m_LayoutElement.preferredWidth, height);
			if (immediately) {
				m_CollapsibleCG.interactable = isExpanded;
				m_CollapsibleCG.blocksRaycasts = isExpanded;
				m_CollapsibleCG.alpha = alpha;
				m_LayoutElement.preferredHeight = height;
			} else {
				m_Tween = DOTween.Sequence ();
				// Expanding grows the height over 0 to 0.2 s and fades in over 0.1 to 0.3 s.
				// Collapsing fades out over 0 to 0.2 s, then shrinks over 0.2 to 0.4 s, so content
				// is hidden before its space is removed.
				float size_delay = m_IsExpanded ? 0f : 0.2f, size_duration = 0.2f;
				float alpha_delay = m_IsExpanded ? 0.1f : 0f, alpha_duration = 0.2f;
				m_CollapsibleCG.interactable = isExpanded;
				m_CollapsibleCG.blocksRaycasts = isExpanded;
				m_Tween.Insert (size_delay, m_LayoutElement.DOPreferredSize (size, size_duration));
				m_Tween.Insert (alpha_delay, m_CollapsibleCG.DOFade (alpha, alpha_duration));
			}
		}

		private void Toggle_ValueChanged (UIToggleable toggle, bool value) {
			IsExpanded = value;
		}

		private float GetCollapsedHeight () {
			return m_HeaderPanel.rect.height;
		}

		private float GetExpandedHeight () {
			var h1 = m_HeaderPanel.rect.height;
			var h2 = m_CollapsiblePanel.rect.height;
			return h1 + h2;
		}
		#endregion
	}
}
