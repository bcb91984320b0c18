using DG.Tweening;
using UnityEngine;

/// <summary>
/// A <see cref="DealerDeckDisplayUI"/> containing dealer card behavior for expert level
/// </summary>
public class ExpertDealerDeckDisplayUI : DealerDeckDisplayUI
{
    /// <summary>
    /// Creates the local deck and organizes them for display on screen. 
    /// </summary>
    /// <param name="deck">Deck that will be represented.</param>
    /// <param name="count">Number of cards to be created in display.</param>
    /// <param name="bottomDeal">Whether or not this is a one or two card dealing.</param>
    public override void Setup(Cards deck, int count, bool bottomDeal = false)
    {
        // bottomDeal is always passed as false; the expert layout has no two-card variant.
        base.Setup(deck, count, false);

        // Lays out every card except the last, left to right; sortingOrder keeps later cards drawn
        // on top.
        for (int i = 0; i < count - 1; ++i)
        {
            GameObject parent = Instantiate(m_cardPrefab, m_parentObject.transform);
            parent.GetComponent<SpriteRenderer>().sortingOrder = i;
            Vector3 position = m_startPosition.position;
            position.x += m_offset;

            parent.transform.position = position;
            if (deck[i].isPaintMarked)
            {
                PaintedCardSetup(parent, deck[i]);
            }
            else if (deck[i].DaubMark != Daub.None)
            {
                parent.GetComponent<SpriteRenderer>().sprite = m_spriteDeck.GetCardDaubMarkSprite(deck[i]);
            }

            m_cardList.Add(parent);

            // No spacing is added after the last spread card, so the gap before the top card is
            // m_toDealCardSeperation alone.
            if (i < count - 2)
            {
                m_offset += m_cardSeperationDistance;
            }
        }

        m_offset += m_toDealCardSeperation;

        // The top card shows the deck's last element and sits apart from the spread; count must
        // match deck.Count for the two to agree.
        GameObject topCard = Instantiate(m_cardPrefab, m_parentObject.transform);
        topCard.GetComponent<SpriteRenderer>().sortingOrder = count - 1;
        Vector3 topCardPosition = m_startPosition.position;
        topCardPosition.x += m_offset;

        topCard.transform.position = topCardPosition;
        if (deck[deck.Count - 1].isPaintMarked)
        {
            PaintedCardSetup(topCard, deck[deck.Count - 1]);
        }
        else if (deck[deck.Count - 1].DaubMark != Daub.None)
        {
            topCard.GetComponent<SpriteRenderer>().sprite = m_spriteDeck.GetCardDaubMarkSprite(deck[deck.Count - 1]);
        }

        m_cardList.Add(topCard);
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

        if(m_activePaintData?.value.paintData.Count > 0)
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
            // The retry expects SetupCardSprite to add an entry keyed by data.name to the active
            // paint data.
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
