/*
 * On enable, tilts this RectTransform to face a point 5 units below it, using world down as up,
 * then gives the child the opposite x angle so the child stays untilted.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class LookDown : MonoBehaviour {
	[SerializeField] private RectTransform m_childUITransform;
	
	private RectTransform m_uiTransform;

	private void OnEnable() {
		if (m_uiTransform == null) {
			m_uiTransform = GetComponent<RectTransform>();
		}

		m_uiTransform.transform.LookAt(new Vector3(m_uiTransform.position.x, m_uiTransform.position.y - 5,
			m_uiTransform.position.z), Vector3.down);
		m_childUITransform.localEulerAngles = new Vector3(-m_uiTransform.localEulerAngles.x, 0, 0);
	}
}
