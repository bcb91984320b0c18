/*
 * Fades in a J, Q, K or A card sprite over 0.5 s with DOTween when a choice is set. m_fillRoutine
 * is non-null while a fade is in progress, so a new SetChoice first resets it. Enabling or
 * disabling starts the card fully transparent and turns the background on or off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class FingersCrossUI : MonoBehaviour
{
    [SerializeField]
    private CardValueVar m_cardRef;
    [SerializeField]
    private Image m_background;
    [SerializeField]
    private Image m_card;

    [Header("Card References")]
    [SerializeField]
    private Sprite m_jCard;
    [SerializeField]
    private Sprite m_qCard;
    [SerializeField]
    private Sprite m_kCard;
    [SerializeField]
    private Sprite m_aCard;

    /// <summary>
    /// Cleared by FillingCircle when its wait ends, or by ResetChoice.
    /// </summary>
    private IEnumerator m_fillRoutine;

    private void OnEnable()
    {
        Color color = m_card.color;
        color.a = 0;
        m_card.color = color;
        m_background.enabled = true;
    }

    private void OnDisable()
    {
        Color color = m_card.color;
        color.a = 0;
        m_card.color = color;
        m_background.enabled = false;
    }

    public void ResetChoice()
    {
        if(m_fillRoutine != null)
        {
            StopCoroutine(m_fillRoutine);
            m_fillRoutine = null;
        }

        // The running fade is completed before alpha is forced to 0, so the tween cannot later
        // raise it again.
        m_card.DOComplete();
        Color color = m_card.color;
        color.a = 0;
        m_card.color = color;
    }

    public void SetChoice(float duration)
    {
        if(m_fillRoutine != null)
        {
            // A reset only happens while a fade is pending; after a finished fade, the new sprite
            // replaces the old one at full opacity.
            ResetChoice();
        }

        // This overload shows the card held in m_cardRef; duration is not used.
        m_fillRoutine = FillingCircle(m_cardRef.value);
        StartCoroutine(m_fillRoutine);
    }

    public void SetChoice(CardValue value)
    {
        if(m_fillRoutine != null)
        {
            ResetChoice();
        }

        m_fillRoutine = FillingCircle(value);
        StartCoroutine(m_fillRoutine);
    }

    /// <summary>
    /// Any other value leaves the previous sprite in place.
    /// </summary>
    public void SetSprite(CardValue value)
    {
        if(value == CardValue.Ace)
        {
            m_card.sprite = m_aCard;
        }
        else if(value == CardValue.King)
        {
            m_card.sprite = m_kCard;
        }
        else if(value == CardValue.Queen)
        {
            m_card.sprite = m_qCard;
        }
        else if(value == CardValue.Jack)
        {
            m_card.sprite = m_jCard;
        }
    }

    private IEnumerator FillingCircle(CardValue value)
    {
        SetSprite(value);
        // Any earlier tween on the card is finished first so that two fades do not run at once.
        m_card.DOComplete();
        m_card.DOFade(1, 0.5f);

        // The wait matches the 0.5 s fade before the routine marks itself done.
        yield return new WaitForSeconds(0.5f);

        m_fillRoutine = null;                           
    }
}
