using DG.Tweening;
using System.Linq;
using UnityEngine;

/// <summary>
/// A <see cref="DealerDeckDisplayUI"/> containing false-second dealer card behavior.
/// </summary>
public class FalseSecondDealerDeckDisplayUI : DealerDeckDisplayUI
{
    private bool m_bottomDeal = false;
    private float m_originalSpacing;

    /// <summary>
    /// Creates the local deck and organizes them for display on screen. 
    /// </summary>
    /// <param name="deck">Deck that will be represented.</param>
    /// <param name="count">Number of cards to be created in display.</param>
    /// <param name="bottomDeal">Whether or not this is a one or two card dealing.</param>
    public override void Setup(Cards deck, int count, bool bottomDeal = false)
    {
        base.Setup(deck, count, bottomDeal);

        m_bottomDeal = bottomDeal;
        // Spacing is saved before halving so BottomCardDeal can restore it.
        m_originalSpacing = m_cardSeperationDistance;

        if (bottomDeal)
        {
            // Halves from the current value, so repeated bottom-deal setups without a reset keep
            // shrinking it.
            m_cardSeperationDistance *= 0.5f;
        }

        for (int i = 0; i < count - 1; ++i)
        {
            GameObject parent = Instantiate(m_cardPrefab, m_parentObject.transform);
            parent.GetComponent<SpriteRenderer>().sortingOrder = i;
            m_cardList.Add(parent);
            CardSetup(parent, deck[i]);
        }

        var topCard = Instantiate(m_cardPrefab, m_parentObject.transform);
        topCard.GetComponent<SpriteRenderer>().sortingOrder = count - 1;
        m_cardList.Add(topCard);
        CardSetup(topCard, deck[deck.Count - 1]);

        RepositionCards(deck, bottomDeal);
    }

    /// <summary>
    /// Sets visual elements based on the cards traits.
    /// </summary>
    /// <param name="card">The card <see cref="GameObject"/> associated to the data.</param>
    /// <param name="data">The card data that contains the card type.</param>
    private void CardSetup(GameObject card, Card data)
    {
        if (data.cardState == CardState.Tracked)
        {
            card.GetComponentInChildren<SpriteRenderer>().sprite = m_spriteDeck.GetMiniCardSprite(data, true);

            return;
        }

        if (data.isBentBackwards)
        {
            card.GetComponentInChildren<SpriteRenderer>().sprite = m_spriteDeck.bentBackwardSprite;
        }
        else if (data.isBentForwards)
        {
            card.GetComponentInChildren<SpriteRenderer>().sprite = m_spriteDeck.bentForwardSprite;
        }

        if (data.isPaintMarked)
        {
            PaintedCardSetup(card, data);

            return;
        }

        if (data.DaubMark != Daub.None)
        {
            card.GetComponent<SpriteRenderer>().sprite = m_spriteDeck.GetCardDaubMarkSprite(data);
        }
    }

    /// <summary>
    /// Repositions cards based on the first card dealt and one vs two card dealing.
    /// </summary>
    /// <param name="deck">Deck of <see cref="Card"/> information, only the first element has an effect.</param>
    /// <param name="bottomDeal">Whether or not this is a two card dealing.</param>
    private void RepositionCards(Cards deck, bool bottomDeal)
    {
        m_offset = 0;
        m_yOffset = 0;

        for (int i = 0; i < m_cardList.Count - 1; ++i)
        {
            Vector3 cardPosition = m_startPosition.position;
            cardPosition.x += m_offset;
            cardPosition.y += m_yOffset;

            m_cardList[i].transform.DOMove(cardPosition, .15f);
            m_cardList[i].GetComponent<SpriteRenderer>().sortingOrder = i;

            // In a bottom deal with a tracked first card, that card gets the wide deal gap, set
            // apart from the rest.
            if (((i == 0 && deck[0].cardState == CardState.Tracked) && bottomDeal))
            {
                m_offset += m_toDealCardSeperation;
            }
            else if (i < m_cardList.Count - 2)
            {
                m_offset += m_cardSeperationDistance;
            }

            m_yOffset += m_verticalCardDistance;
        }

        m_offset += m_toDealCardSeperation;
        m_yOffset += m_verticalCardDistance;

        Vector3 topCardPosition = m_startPosition.position;
        // The top card is pushed further out than the spread, by 1.125 times the x offset and
        // twice the y offset.
        topCardPosition.x += m_offset * 1.125f;
        topCardPosition.y += m_yOffset * 2;
        m_cardList[m_cardList.Count - 1].transform.DOMove(topCardPosition, .15f);
        m_cardList[m_cardList.Count - 1].GetComponent<SpriteRenderer>().sortingOrder = m_cardList.Count - 1;
    }

    /// <summary>
    /// Animates the bottom card sliding off the deck, shifting it to the bottom of the deck and repositioning the cards.
    /// </summary>
    /// <param name="deck">Deck of <see cref="Card"/> information.</param>
    public override void BottomCardDeal(Cards deck)
    {
        // Removes the first card's object, then lays out the rest from the deck with its first
        // element taken out.
        GameObject firstCard = m_cardList[0];
        m_cardList.RemoveAt(0);
        Destroy(firstCard);

        // The first card is taken off only for the layout and put back afterwards, so the caller's
        // deck ends unchanged.
        var data = deck.Take(0);

        // Once the new first card is not tracked, full spacing comes back.
        if (deck[0].cardState != CardState.Tracked)
        {
            m_cardSeperationDistance = m_originalSpacing;
        }

        RepositionCards(deck, m_bottomDeal);

        deck.Insert(0, data);

        return;
    }

    /// <summary>
    /// Resets and sets the painted card's sprite to match the card.
    /// </summary>
    /// <param name="card">The card <see cref="GameObject"/> associated to the data.</param>
    /// <param name="data">The card data that contains the card type.</param>
    private void PaintedCardSetup(GameObject card, Card data)
    {
        Sprite cardSprite = null;

        bool found = false;

        if (m_activePaintData?.value.paintData.Count > 0)
        {
            for (int i = 0; i < m_activePaintData?.value.paintData.Count; ++i)
            {
                if (m_activePaintData?.value.paintData[i].key == data.name)
                {
                    found = true;
                    cardSprite = m_activePaintData.value.paintData[i].value;
                    break;
                }
            }
        }

        if (!found)
        {
            m_spriteMerge.SetupCardSprite(data.markedPoints, data.name);
            for (int i = 0; i < m_activePaintData?.value.paintData.Count; ++i)
            {
                if (m_activePaintData?.value.paintData[i].key == data.name)
                {
                    cardSprite = m_activePaintData.value.paintData[i].value;
                    break;
                }
            }
        }

        card.GetComponent<SpriteRenderer>().sprite = cardSprite;
    }
}
