/*
 * Animates a deal-spot prompt. Enabling it fades its images in, resets scales and starts a looping
 * bounce. Disappear hides the arrow, grows the portrait and background while fading them out, and
 * stops the bounce. OnDisable starts a fade-out and resets the portrait scale.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using System.Collections;

public class ShinerDealSpotUI : MonoBehaviour {
	[SerializeField] private Image[] m_imagesToFade;
	[SerializeField] private Image m_bgPartToFade;
	[SerializeField] private Image m_arrow;
	[SerializeField] private GameObject m_containerToBounce;
	[SerializeField] private RectTransform m_portraitContainer;

	private void OnEnable() {
		m_arrow.enabled = true;
		
		m_portraitContainer.DOKill();
		
		m_portraitContainer.DOScale(Vector3.one, 0.01f);
		m_bgPartToFade.GetComponent<RectTransform>().DOScale(Vector3.one, 0.01f);
		
		foreach (var imageToFade in m_imagesToFade) {
			// Finishing earlier fades before zeroing alpha keeps an old tween from overwriting the
			// new fade-in.
			imageToFade.DOComplete();
			
			Color imageColor = imageToFade.color;
			imageColor.a = 0f;
			imageToFade.color = imageColor;
			
			imageToFade.DOFade(1f, 0.5f);
		}
		
		m_bgPartToFade.DOComplete();
		Color bgColor = m_bgPartToFade.color;
		bgColor.a = 0f;
		m_bgPartToFade.color = bgColor;
		m_bgPartToFade.DOFade(0.6f, 0.5f);
		
		StartCoroutine(Bounce());
	}

	private void OnDisable() {
		foreach (var imageToFade in m_imagesToFade) {
			imageToFade.DOComplete();
			imageToFade.DOFade(0f, 0.5f);
		}

		m_bgPartToFade.DOComplete();
		m_bgPartToFade.DOFade(0f, 0.5f);
		
		m_portraitContainer.DOScale(Vector3.one, 0.01f);
	}

	public void Disappear() {
		m_arrow.enabled = false;
		m_portraitContainer.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.5f);
		
		foreach (var imageToFade in m_imagesToFade) {
			// Killing instead of completing lets the fade-out start from the current alpha rather
			// than jumping to the end of a fade-in.
			imageToFade.DOKill();
			imageToFade.DOFade(0f, 0.5f);
		}

		m_bgPartToFade.DOKill();
		m_bgPartToFade.DOFade(0f, 0.5f);

		m_bgPartToFade.GetComponent<RectTransform>().DOScale(new Vector3(1.8f, 1.8f, 1.8f), 0.5f);
		
		StopAllCoroutines();
	}

	private IEnumerator Bounce() {
		m_containerToBounce.GetComponent<RectTransform>().DOScale(Vector3.one, 0.01f);
		
		// Each punch lasts 1.8 seconds and the loop waits 1.8 seconds, so punches run back to back
		// until StopAllCoroutines in Disappear ends them.
		while (true) {
			m_containerToBounce.GetComponent<RectTransform>()
				.DOPunchScale(new Vector3(0.15f, 0.15f, 0.15f), 1.8f, 1, 0f);
			
			yield return new WaitForSeconds(1.8f);
		}
	}
}
