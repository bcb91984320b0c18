/*
 * Each frame, fades an Image and grows it in a repeating cycle driven by unscaled time. With phase
 * t between 0 and 1, alpha is 1 - t and the X and Y scale is 1 + t * m_ImageScale; Z scale stays
 * 1.
 */
using Fentafen.Audio;
using UnityEngine;
using UnityEngine.UI;

namespace UI {

	public class UIPulseAnimation : MonoBehaviour {

		#region Properties

		[Header ("Settings")]
		[SerializeField] private float m_TimeScale = 0.75f;
		[SerializeField] private float m_ImageScale = 0.75f;

		[Header ("Components")]
		[SerializeField] private Image m_Image;

		#endregion

		#region Methods

		protected void Update () {
			Sync (Time.time, Time.unscaledTime);
		}

		private void Sync (float time, float realTime) {
			if (m_Image != null) {
				// With m_TimeScale 0.75, one cycle lasts about 1.33 s; halfway through, alpha is
				// 0.5 and scale is 1.375 when m_ImageScale is 0.75.
				float t = (Time.unscaledTime * m_TimeScale) % 1;
				m_Image.color = m_Image.color.NewAlpha (1f - t);
				float scaleFactor = t * m_ImageScale;
				m_Image.transform.localScale = new Vector3 (1f + scaleFactor, 1f + scaleFactor, 1f);
			}
		}
		#endregion
	}
}
