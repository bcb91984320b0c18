/*
 * Fades a CanvasGroup label in over 0.25 seconds when enabled. On Deactivate it fades the label
 * out, then resets alpha and, unless m_disableGameObject is set, deactivates the object.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

public class LabelUI : MonoBehaviour {
	[SerializeField] private CanvasGroup m_canvasGroup;
	[SerializeField] private bool m_disableGameObject;

	public void Deactivate() {
		// Coroutines cannot start on an inactive object, so a label that is already hidden is left
		// alone.
		if (!gameObject.activeSelf) {
			return;
		}
		
		m_canvasGroup.DOFade(0f, 0.25f);
		StartCoroutine(DelayedDisable());
	}

	private void Awake() {
		if (m_canvasGroup == null) {
			m_canvasGroup = GetComponent<CanvasGroup>();
		}

		if (m_canvasGroup == null) {
			Debug.LogError("Canvas Group not found on Label GameObject!");
		}
	}

	private void OnEnable() {
		if (m_canvasGroup == null) {
			m_canvasGroup = GetComponent<CanvasGroup>();
		}
		
		m_canvasGroup.DOKill();
		m_canvasGroup.alpha = 0f;
		m_canvasGroup.DOFade(1f, 0.25f);
	}

	private void OnDisable() {
		m_canvasGroup.DOKill();
		
		m_canvasGroup.alpha = 0f;
		if (!m_disableGameObject) {
			this.gameObject.SetActive(false);
		}
	}

	private IEnumerator DelayedDisable() {
		// Waits for the fade to finish, then runs the same reset as OnDisable.
		yield return new WaitForSeconds(0.25f);
		OnDisable();
	}
}
