/*
 * Shows one of three exclusive portrait states (mystery, locked or a sprite portrait) and drives a
 * highlight animation state. Each setter turns all three state objects off before enabling its
 * own, so switching from any state leaves only one visible. Start caches the UIAnimations on the
 * same GameObject and begins in the mystery state. SetHighlighted uses that cached component, so
 * it depends on Start having run.
 */
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace MapUI
{
	//----------------------------------------------------------------
	public class MapPortrait : MonoBehaviour
	//----------------------------------------------------------------
	{
		#region Overridables

		protected void Start()
		{
			m_Animations = GetComponent<UIAnimations>();
			SetMystery();
		}

		#endregion // Overridables

		#region Public API

		public void SetMystery()
		{
			m_Mystery.Ref()?.SetActive(false);
			m_Locked.Ref()?.SetActive(false);
			m_Portrait.Ref()?.SetActive(false);
			m_Mystery.Ref()?.SetActive(true);
		}

		public void SetLocked()
		{
			m_Mystery.Ref()?.SetActive(false);
			m_Locked.Ref()?.SetActive(false);
			m_Portrait.Ref()?.SetActive(false);
			m_Locked.Ref()?.SetActive(true);
		}

		public void SetPortrait(Sprite sprite)
		{
			m_Mystery.Ref()?.SetActive(false);
			m_Locked.Ref()?.SetActive(false);
			m_Portrait.Ref()?.SetActive(false);
			m_Portrait.Ref()?.SetActive(true);
			// The portrait object is enabled even if no Image is assigned; only the sprite swap is
			// skipped.
			if (m_Image != null)
			{
				m_Image.sprite = sprite;
			}
		}

		public void SetHighlighted(bool isHighlighted)
		{
			m_Animations.SetState(m_HighlightedAnimID, isHighlighted);
		}

		#endregion // Public API

		#region Inspector

		/// <summary>
		/// Editor buttons that call the state setters on this component.
		/// </summary>
		[InspectorButton(nameof(SetMystery), typeof(MapPortrait))]
		[InspectorButton(nameof(SetLocked), typeof(MapPortrait))]
		[InspectorButton(nameof(SetPortrait), typeof(MapPortrait))]
		[Header("Components")]
		[SerializeField] private GameObject m_Mystery = default;
		[SerializeField] private GameObject m_Locked = default;
		[SerializeField] private GameObject m_Portrait = default;
		[SerializeField] private Image m_Image = default;

		[Header("Animations")]
		[SerializeField] private string m_HighlightedAnimID = "Highlighted";

		#endregion // Inspector

		#region Internal

		private UIAnimations m_Animations;

		#endregion // Internal
	}
}
