/*
 * Full-screen fade reached through a lazily found singleton: Fade tweens the alpha of the Image on
 * this object to 1 or 0 with DOTween. Initialise runs once, on the first enable or the first Fade,
 * and starts the image transparent; disabling also makes it transparent.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649
public class TransitionUI : MonoBehaviour
{
    private static TransitionUI m_instance;

    private Image m_image;

    private bool m_hasInitialised;

    public static TransitionUI Instance
    {
        get
        {
            if (m_instance == null)
            {
                // FindObjectOfType skips inactive objects, so with none active this returns null
                // and the search runs again on each access.
                m_instance = FindObjectOfType<TransitionUI>();
            }

            return m_instance;
        }
    }

    private void OnEnable()
    {
        Initialise();
    }

    private void OnDisable()
    {
        if (m_image == null)
            return;

        var col = m_image.color;
        col.a = 0;
        m_image.color = col;
    }

    public void Fade(bool fadeIn, float fadeTime, Color color, bool forceFade = false) {
        if (!m_hasInitialised) {
            Initialise();
        }

        if (m_image == null) {
            return;
        }

        // The passed color sets both the tint and the starting alpha of the fade.
        m_image.color = color;

        // Starting from the opposite alpha makes the fade always run the full range, for example
        // from 0 up to 1 when fading in.
        if (forceFade) {
            var tempColor = m_image.color;
            tempColor.a = fadeIn? 0f : 1f;
            m_image.color = tempColor;
        }

        m_image.DOFade(fadeIn ? 1f : 0f, fadeTime);
    }

    private void Initialise()
    {
        if (m_hasInitialised)
            return;
        // Set before the Image lookup, so a missing Image is not searched for again.
        m_hasInitialised = true;

        m_image = GetComponent<Image>();

        if (m_image == null)
            return;

        var col = m_image.color;
        col.a = 0;
        m_image.color = col;
    }
}
