/*
 * Plays a pop-in label each time the object is enabled. The background widens from zero width
 * while the text scales up and fades in. After a hold, both fade out and the object deactivates
 * itself. That triggers OnDisable, which jumps all tweens to their end values and forces both
 * alphas to zero, ready for the next enable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class LabelController : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private float m_fadeInTime = default;
    [SerializeField] private float m_fadeOutTime = default;
    [SerializeField] private float m_displayTime = default;
    [SerializeField] private bool m_useParticles = default;

    [Header("References")]
    [SerializeField] private GameObject m_particles = default;
    [SerializeField] private GameObject m_label = default;
    [SerializeField] private GameObject m_labelText = default;

    private void OnEnable()
    {
        // Killing leftover tweens first means a re-enable during a fade-out does not let the old
        // fade fight the new fade-in.
        m_label.GetComponent<Image>().DOKill();
        m_labelText.GetComponent<TextMeshProUGUI>().DOKill();

        m_particles.SetActive(m_useParticles);

        var color = m_label.GetComponent<Image>().color;
        color.a = 1;
        m_label.GetComponent<Image>().color = color;
        color = m_labelText.GetComponent<TextMeshProUGUI>().color;
        color.a = 0;
        m_labelText.GetComponent<TextMeshProUGUI>().color = color;

        // X scale 0 with Y at 1 makes the background grow sideways rather than from a point.
        m_label.GetComponent<RectTransform>().localScale = new Vector3(0, 1, 1);
        m_labelText.GetComponent<RectTransform>().localScale = Vector3.zero;
        m_labelText.GetComponent<RectTransform>().DOScale(Vector3.one, m_fadeInTime);
        m_label.GetComponent<RectTransform>().DOScaleX(1, m_fadeInTime);
        m_labelText.GetComponent<TextMeshProUGUI>().DOFade(1, m_fadeInTime);

        StartCoroutine(Display());
    }

    IEnumerator Display()
    {
        // The wait covers the fade-in as well. For example, 0.3 s of fade-in plus 1.5 s of display
        // starts the fade-out 1.8 s after enable.
        yield return new WaitForSeconds(m_displayTime + m_fadeInTime);

        m_label.GetComponent<Image>().DOFade(0, m_fadeOutTime);
        // The text fades in half the time, so it is gone before the background finishes fading.
        m_labelText.GetComponent<TextMeshProUGUI>().DOFade(0, m_fadeOutTime / 2);

        yield return new WaitForSeconds(m_fadeOutTime);

        gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        StopAllCoroutines();

        // Completing the tweens before forcing alpha to 0 stops a still-running fade from
        // overwriting that alpha later.
        m_label.GetComponent<Image>().DOComplete();
        m_label.GetComponent<RectTransform>().DOComplete();
        var color = m_label.GetComponent<Image>().color;
        color.a = 0;
        m_label.GetComponent<Image>().color = color;

        m_labelText.GetComponent<TextMeshProUGUI>().DOComplete();
        m_labelText.GetComponent<RectTransform>().DOComplete();
        color = m_labelText.GetComponent<TextMeshProUGUI>().color;
        color.a = 0;
        m_labelText.GetComponent<TextMeshProUGUI>().color = color;
    }
}
