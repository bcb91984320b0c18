/*
 * Drives one seat's column of card images, made up of a portrait, card slots limited by the try
 * count, tutorial highlight overlays and per-try feedback marks. SetupDisplay resets the
 * highlights and enables the slots. ShouldDisplayFeedback sets the two flags that ShowFeedback
 * needs. ChangeDisplay swaps every slot's sprite, either instantly or through a fade-out and
 * fade-in, and then starts the highlight. Highlight and feedback images are hidden by completing
 * any running tweens and setting alpha to zero directly.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SingleStackCardPlayerUI : MonoBehaviour
{
    [SerializeField]
    private Image m_playerIcon;
    [SerializeField]
    private Image[] m_cardDisplay;
    [SerializeField]
    private bool m_practiseMode;
    [SerializeField]
    private bool m_visibleFeedback;

    [Header("Tutorial")]
    [SerializeField]
    private Image[] m_highlightImage;
    [SerializeField]
    private float m_fadeAlpha;
    [SerializeField]
    private Image[] m_feedbackImage;
    [SerializeField]
    private Sprite m_correctSprite;
    [SerializeField]
    private Sprite m_negativeSprite;


    public void SetupDisplay(Sprite player, int tryNumber)
    {
        for(int i = 0; i  < m_highlightImage.Length; i++)
        {
            // Completing the tween first stops a running fade from overwriting the zero alpha set
            // below.
            m_highlightImage[i].DOComplete();
            var c = m_highlightImage[i].color;
            c.a = 0;
            m_highlightImage[i].color = c;
        }
        
        m_playerIcon.sprite = player;
        for (int i = 0; i < m_cardDisplay.Length; i++)
        {
            // Slots with an index below tryNumber are enabled. For example, tryNumber 2 with four
            // slots enables slots 0 and 1, and a tryNumber of zero or less disables all of them.
            if(i <= tryNumber - 1)
            {
                m_cardDisplay[i].enabled = true;
            }
            else
            {
                m_cardDisplay[i].enabled = false;
            }
        }
    }

    public List<Image> CardDisplays()
    {
        List<Image> imageList = new List<Image>();
        for (int i = 0; i < m_cardDisplay.Length; i++)
        {
            // isActiveAndEnabled also needs an active GameObject, so a slot inside an inactive
            // hierarchy is skipped even when it is enabled.
            if (m_cardDisplay[i].isActiveAndEnabled)
            {
                imageList.Add(m_cardDisplay[i]);
            }
        }
        return imageList;
    }

    public void ShouldDisplayFeedback(bool value, bool isAccomplice)
    {
        m_practiseMode = value;
        m_visibleFeedback = isAccomplice;
        if (!value)
        {
            for (int i = 0; i < m_feedbackImage.Length; i++)
            {
                m_feedbackImage[i].DOComplete();
                var c = m_feedbackImage[i].color;
                c.a = 0;
                m_feedbackImage[i].color = c;
            }
        }
    }

    public void ChangeDisplay(Sprite sprite, float time, bool instant = false)
    {
        if(!instant) StartCoroutine(ChangeIconRoutine());
        else
        {
            for (int i = 0; i < m_cardDisplay.Length; i++)
            {
                m_cardDisplay[i].sprite = sprite;
                var c = m_cardDisplay[i].color;
                c.a = 1;
                m_cardDisplay[i].color = c;
            }
            DisplayHighlight(true);
        }

        IEnumerator ChangeIconRoutine()
        {
            // For example, time 1.2 fades the slots out over 1.0 s, swaps the sprites once they
            // are hidden, and then fades them to m_fadeAlpha over 1.2 s.
            float fadeOutTime = time / 1.2f;
            for (int i = 0; i < m_cardDisplay.Length; i++)
            {
                m_cardDisplay[i].DOFade(0, fadeOutTime);
            }
            yield return new WaitForSeconds(fadeOutTime);
            for (int i = 0; i < m_cardDisplay.Length; i++)
            {
                m_cardDisplay[i].sprite = sprite;
                m_cardDisplay[i].DOFade(m_fadeAlpha, time);
            }
            DisplayHighlight(true);
        }
    }

    public void DisplayHighlight(bool display)
    {
        if(display)
        {
            for (int i = 0; i < m_highlightImage.Length; i++)
            {
                m_highlightImage[i].DOFade(1f, 0.25f);
            }
            // Fades each highlight in over a quarter second and then starts the repeating
            // punch-scale bounce.
            StartCoroutine(HighlightBounce());
        }
        else
        {
            for (int i = 0; i < m_highlightImage.Length; i++)
            {
                m_highlightImage[i].DOComplete();
                var c = m_highlightImage[i].color;
                c.a = 0;
                m_highlightImage[i].color = c;
            }
        }
    }

    private IEnumerator HighlightBounce()
    {
        List<RectTransform> transform = new List<RectTransform>();
        for(int i = 0; i < m_highlightImage.Length; i++)
        {
            transform.Add(m_highlightImage[i].GetComponent<RectTransform>());
        }
        

        while (true)
        {
            for (int i = 0; i < transform.Count; i++)
            {
                // Each punch lasts one second, the same as the wait below, so the punches play
                // back to back.
                transform[i].DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 1, 1, 1);
            }
            yield return new WaitForSeconds(1f);
        }
    }

    public void ShowFeedback(bool correct, int id)
    {
        // Feedback appears only when both flags set by ShouldDisplayFeedback are true. id picks
        // the try's feedback image and must be a valid index into m_feedbackImage.
        if (m_practiseMode && m_visibleFeedback)
        {
            m_feedbackImage[id].sprite = correct ? m_correctSprite : m_negativeSprite;
            var c = m_feedbackImage[id].color;
            c.a = 1;
            m_feedbackImage[id].color = c;
        }
    }
}
