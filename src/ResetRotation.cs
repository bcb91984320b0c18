/*
 * On enable, sets this transform's x and y angles to zero and its z angle to the negative of
 * m_parent's local z, cancelling that turn.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class ResetRotation : MonoBehaviour {
	[SerializeField] private Transform m_parent;
	
	private Transform m_transform;

	private void OnEnable() {
		if (m_transform == null) {
			m_transform = GetComponent<Transform>();
		}

		Vector3 parentAngles = m_parent.localEulerAngles;
		
		m_transform.localEulerAngles = new Vector3(0, 0, -parentAngles.z);
	}
}
