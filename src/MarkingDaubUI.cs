/*
 * Drives a four-slot card picker in which m_card and m_bg are parallel arrays. Slots 0 to 3 show
 * A, K, Q and J for red, or 5, 4, 3 and 2 for black. Enabling, disabling and ResetChoice hide
 * every card and background and empty the fill circle. Activating sets the sprites and shows all
 * slots at 0.6 alpha. A choice then lifts the chosen slot to full alpha on a white background
 * while the other slots stay dim on black, with both background colours at 0.4 alpha. isActive
 * records whether the slots are currently shown.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MarkingDaubUI : MonoBehaviour
{
    [SerializeField] private Image m_fillCircle;
    [SerializeField] private RectTransform m_uiHolder;
    [SerializeField] private Image[] m_card;
    [SerializeField] private Image[] m_bg;
    [Header("Card References")]
    [SerializeField] private Sprite m_jRedCard;
    [SerializeField] private Sprite m_qRedCard;
    [SerializeField] private Sprite m_kRedCard;
    [SerializeField] private Sprite m_aRedCard;
    [SerializeField] private Sprite m_5BlackCard;
    [SerializeField] private Sprite m_4BlackCard;
    [SerializeField] private Sprite m_3BlackCard;
    [SerializeField] private Sprite m_2BlackCard;
    /// <summary>
    /// Only DeactivateVisuals clears this; while it is true, later calls skip the fade step.
    /// </summary>
    [HideInInspector] public bool isActive;

    public Vector2 UiHolderPosition { set => m_uiHolder.anchoredPosition = value; }
    private void OnEnable()
    {
        DeactivateVisuals();
        m_fillCircle.fillAmount = 0;
    }

    private void OnDisable()
    {
        DeactivateVisuals();
        m_fillCircle.fillAmount = 0;
    }

    public void ResetChoice()
    {
        DeactivateVisuals();
        m_fillCircle.fillAmount = 0;
    }

    public void ActivateVisuals(bool isBlack)
    {
        SetSprite(isBlack);
        SetChoice(CardValue.None);
        // The fade runs only on the first activation after a reset.
        if (!isActive)
        {
            for (int i = 0; i < m_card.Length; ++i)
            {
                // DOComplete finishes any running tween first, so it cannot overwrite colours set
                // afterwards.
                m_card[i].DOComplete();
                m_card[i].DOFade(0.6f, 0.5f);
                m_bg[i].DOComplete();
            }
        }
        isActive = true;
    }

    public void SetChoice(CardValue value, bool isBlack)
    {
        if (!isActive)
        {
            for (int i = 0; i < m_card.Length; ++i)
            {
                m_card[i].DOComplete();
                m_card[i].DOFade(0.6f, 0.5f);
                m_bg[i].DOComplete();
            }
        }
        SetSprite(isBlack);
        SetChoice(value);

        isActive = true;
    }

    public void SetChoice(CardValue value)
    {
        switch (value)
        {
            case CardValue.Ace:
                // The loop is bounded by m_bg.Length but also indexes m_card, so the two arrays
                // must be the same length. Ace uses slot 0, matching SetSprite.
                for (int i = 0; i < m_bg.Length; ++i)
                {
                    m_card[i].DOComplete();
                    Color color = m_card[i].color;
                    color.a = i == 0 ? 1 : 0.6f;
                    m_card[i].color = color;
                    // The chosen slot's background is white and the rest are black, and both then
                    // have their alpha forced to 0.4.
                    m_bg[i].color = i == 0 ? Color.white : Color.black;
                    color = m_bg[i].color;
                    color.a = 0.4f;
                    m_bg[i].color = color;
                }
                break;
            case CardValue.King:
                for (int i = 0; i < m_bg.Length; ++i)
                {
                    m_card[i].DOComplete();
                    Color color = m_card[i].color;
                    color.a = i == 1 ? 1 : 0.6f;
                    m_card[i].color = color;
                    m_bg[i].color = i == 1 ? Color.white : Color.black;
                    color = m_bg[i].color;
                    color.a = 0.4f;
                    m_bg[i].color = color;
                }
                break;
            case CardValue.Queen:
                for (int i = 0; i < m_bg.Length; ++i)
                {
                    m_card[i].DOComplete();
                    Color color = m_card[i].color;
                    color.a = i == 2 ? 1 : 0.6f;
                    m_card[i].color = color;
                    m_bg[i].color = i == 2 ? Color.white : Color.black;
                    color = m_bg[i].color;
                    color.a = 0.4f;
                    m_bg[i].color = color;
                }
                break;
            case CardValue.Jack:
                for (int i = 0; i < m_bg.Length; ++i)
                {
                    m_card[i].DOComplete();
                    Color color = m_card[i].color;
                    color.a = i == 3 ? 1 : 0.6f;
                    m_card[i].color = color;
                    m_bg[i].color = i == 3 ? Color.white : Color.black;
                    color = m_bg[i].color;
                    color.a = 0.4f;
                    m_bg[i].color = color;
                }
                break;
            default:
                // None, or any value without its own case, leaves every slot dimmed on black.
                for (int i = 0; i < m_bg.Length; ++i)
                {
                    m_card[i].DOComplete();
                    Color color = m_card[i].color;
                    color.a = 0.6f;
                    m_card[i].color = color;
                    m_bg[i].color = Color.black;
                    color = m_bg[i].color;
                    color.a = 0.4f;
                    m_bg[i].color = color;
                }
                break;
        }
    }

    public void SetSprite(bool isBlack)
    {
        // Only slots 0 to 3 get sprites, and any further slot keeps its own.
        for (int i = 0; i < m_card.Length; ++i)
        {
            if (i == 0)
            {
                m_card[i].sprite = isBlack ? m_5BlackCard : m_aRedCard;
            }
            else if (i == 1)
            {
                m_card[i].sprite = isBlack ? m_4BlackCard : m_kRedCard;
            }
            else if (i == 2)
            {
                m_card[i].sprite = isBlack ? m_3BlackCard : m_qRedCard;
            }
            else if (i == 3)
            {
                m_card[i].sprite = isBlack ? m_2BlackCard : m_jRedCard;
            }
        }
    }

    private void DeactivateVisuals()
    {
        isActive = false;
        // Sets alpha to zero rather than disabling the images, so the colours stay as they were
        // and only the opacity is hidden.
        for (int i = 0; i < m_card.Length; ++i)
        {
            m_card[i].DOComplete();
            m_bg[i].DOComplete();
            Color color = m_card[i].color;
            color.a = 0;
            m_card[i].color = color;
            color = m_bg[i].color;
            color.a = 0;
            m_bg[i].color = color;
        }
    }
}
