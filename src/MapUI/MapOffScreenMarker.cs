/*
 * Keeps an indicator near the edge of its parent area that points toward a target RectTransform
 * while that target is off screen. Each LateUpdate projects the target into screen space with the
 * root canvas's camera to decide whether the indicator is shown. It then clamps the target's local
 * position inside the indicator's parent rect, rotates the pointer toward the real target and
 * pushes the indicator along that axis with a sine pulse. A null target hides the indicator, and
 * SetIconStyle picks which of four icon objects is visible.
 */
using UI;
using UnityEngine;

namespace MapUI
{
	//================================================================
	public class MapOffScreenMarker : MonoBehaviour
	//================================================================
	{
		#region Types

		public enum IconStyles
		{
			Freeplay,
			FirstVisit,
			SecondVisit,
			Camp
		}

		#endregion // Types

		#region Overridables

		protected void Start()
		{
			// Cached once here. LateUpdate reads renderMode and worldCamera from this canvas, and
			// Unity runs Start before the first LateUpdate.
			m_Canvas = this.GetRootCanvas();

			// Starts hidden with the second argument true, the same call LateUpdate makes when
			// there is no target.
			m_Indicator.SetShown(false, true);
		}

		//----------------------------------------------------------------
		protected void LateUpdate()
		//----------------------------------------------------------------
		{
			if (m_Target != null)
			{
				Vector3 targetPos = m_Target.position;
				Rect rect = new Rect(0, 0, Screen.width, Screen.height);
				// For a ScreenSpaceOverlay canvas the camera argument is null, because overlay UI
				// already sits in screen pixels.
				Vector2 screenPos = RectTransformUtility.WorldToScreenPoint((m_Canvas.renderMode == RenderMode.ScreenSpaceOverlay) ? null : m_Canvas.worldCamera, targetPos);
				bool isLocationOnScreen = rect.Contains(screenPos);
				m_Indicator.SetShown(!isLocationOnScreen, false);

				var indicatorArea = m_Indicator.transform.parent.GetRT();
				var areaRect = indicatorArea.rect;
				var localTargetPos = indicatorArea.InverseTransformPoint(targetPos);
				var projectedPos = localTargetPos;
				// Clamps each axis separately inside the area, inset by the margin. For example,
				// with xMin -500, xMax 500 and margin 100, a target at local x 800 is clamped to
				// 400.
				projectedPos.x = Mathf.Clamp(projectedPos.x, areaRect.xMin + m_IndicatorMargin.x, areaRect.xMax - m_IndicatorMargin.x);
				projectedPos.y = Mathf.Clamp(projectedPos.y, areaRect.yMin + m_IndicatorMargin.y, areaRect.yMax - m_IndicatorMargin.y);

				m_Indicator.GetRT().anchoredPosition = projectedPos;

				var localTargetPath = localTargetPos - projectedPos; // vector from the "virtual" target position to the "actual"
				// Gives the Z angle that turns the pointer's local up axis opposite to the path. A
				// target straight to the right, with path (200, 0), gives 90 degrees, and up then
				// maps to (-1, 0).
				float localTargetAngle = Mathf.Atan2(localTargetPath.x, -localTargetPath.y) * Mathf.Rad2Deg;

				m_Pointer.localRotation = Quaternion.Euler(0f, 0f, localTargetAngle);

				// Unscaled time keeps the animation running even when Time.timeScale is 0.
				// sonarTime repeats from 0 to 1 about every 1.33 seconds.
				float pulseTime = Time.unscaledTime * 1.75f;
				float sonarTime = (Time.unscaledTime * 0.75f) % 1.0f;
				float pulseAmount = Mathf.Sin(pulseTime);

				Vector3 direction = m_Pointer.localRotation * Vector2.up;
				// pulseAmount lies in [-1, 1], so the offset along the pointer axis is between 20
				// and 40 local units.
				Vector3 targetOffset = direction * (3f + pulseAmount) * 10f;

				projectedPos += targetOffset;
				// This assignment replaces the clamped position set above, so the final spot is
				// clamped position plus pulse offset.
				m_Indicator.GetRT().anchoredPosition = projectedPos;

				// Pulse image
				if (m_PulseImage != null)
				{
					// Over each sonar cycle the image scales from 1 up to 1.75 while its alpha
					// falls from 1 to 0.
					float pulse = sonarTime * 0.75f;
					m_PulseImage.color = Util.NewAlpha(m_PulseImage.color, 1.0f - sonarTime);
					m_PulseImage.transform.localScale = new Vector3(1.0f + pulse, 1.0f + pulse, 1f);
				}
			}
			else
			{
				m_Indicator.SetShown(false, true);
			}
		}

		#endregion // Overridables

		#region Public API

		public void SetTarget(RectTransform target)
		{
			m_Target = target;
		}

		public void SetIconStyle(IconStyles style)
		{
			// Each icon is active only when its style matches, so at most one of the assigned
			// icons stays on.
			m_FreeplayIcon.Ref()?.SetActive(style == IconStyles.Freeplay);
			m_CampIcon.Ref()?.SetActive(style == IconStyles.Camp);
			m_FirstVisitIcon.Ref()?.SetActive(style == IconStyles.FirstVisit);
			m_SecondVisitIcon.Ref()?.SetActive(style == IconStyles.SecondVisit);
		}

		#endregion // Public API

		#region Inspector

		[SerializeField] private RectTransform m_Target = default;
		[SerializeField] private UI.UIShowable m_Indicator = default;
		[SerializeField] private RectTransform m_Pointer = default;
		/// <summary>
		/// Inset applied on each side, in the local units of the indicator's parent rect.
		/// </summary>
		[SerializeField] private Vector2 m_IndicatorMargin = new Vector2(100, 100);
		[SerializeField] private GameObject m_FreeplayIcon = default;
		[SerializeField] private GameObject m_CampIcon = default;
		[SerializeField] private GameObject m_FirstVisitIcon = default;
		[SerializeField] private GameObject m_SecondVisitIcon = default;
		[SerializeField] private UnityEngine.UI.Image m_PulseImage = default;

		#endregion // Inspector

		#region Internal

		private Canvas m_Canvas;

		#endregion // Internal
	}
}
