/*
 * Shows one group of mini cards in the hand stack display, either with a talker portrait or
 * without one. Each setup call destroys the current cards and creates cardsInHand new ones,
 * keeping their CardUI components in m_cards in creation order. SetSprites, GetCardPosition and
 * GetCardTransform address those cards by index, so any index must be below the count from the
 * last setup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HandStackUIPlayer : MonoBehaviour
{
    [SerializeField] private GameObject portraitContainer;
    [SerializeField] private Image playerIcon;
    [SerializeField] private Image portraitBorder;
    [SerializeField] private GameObject cardPrefab;
    [SerializeField] private Transform container;
    /// <summary>
    /// Multiplies each card's preferred width when no portrait is shown; a value of 2 turns a width
    /// of 40 into 80.
    /// </summary>
    [SerializeField, Range(1.0f, 3.0f)] private float cardScaleWhenPortraitDisabled;
    
    private readonly List<CardUI> m_cards = new List<CardUI>();
    
    public void SetupDisplay(Sprite portrait, Color borderTint, int cardsInHand)
    {
        portraitContainer.SetActive(true);
        playerIcon.sprite = portrait;
        portraitBorder.color = borderTint;
        
        // clear existing displayed cards
        foreach (var cardUI in m_cards)
        {
            // The old cards are destroyed so that the new count matches cardsInHand exactly.
            Destroy(cardUI.gameObject);
        }
        m_cards.Clear();
        
        // add exact number of cards represented by this grouping
        for (int i = 0; i < cardsInHand; i++)
        {
            GameObject newCard = Instantiate(cardPrefab, container);
            m_cards.Add(newCard.GetComponent<CardUI>());
        }
    }

    public void SetupDisplayWithoutPortrait(int cardsInHand)
    {
        portraitContainer.SetActive(false);
        
        // clear existing displayed cards
        foreach (var cardUI in m_cards)
        {
            Destroy(cardUI.gameObject);
        }
        m_cards.Clear();
        
        // add exact number of cards represented by this grouping
        for (int i = 0; i < cardsInHand; i++)
        {
            GameObject newCard = Instantiate(cardPrefab, container);
            m_cards.Add(newCard.GetComponent<CardUI>());
            
            // scale up the cards as each doesn't represent a grouping anymore
            newCard.GetComponent<LayoutElement>().preferredWidth *= cardScaleWhenPortraitDisabled;
        }
    }

    public void SetSprites(int index, Sprite card, Sprite feedback, bool animate, bool focus)
    {
        // Uses a white feedback tint for callers that give no tint.
        SetSprites(index, card, feedback, Color.white, animate, focus);
    }
    
    public void SetSprites(int index, Sprite card, Sprite feedback, Color feedbackTint, bool animate, bool focus)
    {
        m_cards[index].SetSprites(card, feedback, feedbackTint, animate, focus);
    }
    
    public Vector3 GetCardPosition(int cardIndex)
    {
        return m_cards[cardIndex].GetCardPosition();
    }
    
    public RectTransform GetCardTransform(int cardIndex)
    {
        return m_cards[cardIndex].GetComponent<RectTransform>();
    }
}
