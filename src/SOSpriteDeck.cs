/*
 * Holds the sprites for a card deck and looks them up. Suited sprites live in cards and value-only
 * sprites in neutralCards. Each bordered array is read at the same index as the plain match, so
 * every pair must keep the same order and length. GetMiniCardSpriteForConstraint tries a dedicated
 * constraint sprite first, then falls back to the card back or a value-only sprite. Lookups are
 * linear scans that return the first match, or null.
 */
using System;
using UnityEngine;

[Serializable]
public struct SpriteCard
{
    public Suit cardSuit;
    public CardValue cardValue;
    public Sprite cardSprite;

    public SpriteCard(Suit suit, CardValue cv, Sprite s)
    {
        cardSuit = suit;
        cardValue = cv;
        cardSprite = s;
    }
}

[Serializable]
public struct NeutralSpriteCard
{
    public CardValue cardValue;
    public Sprite cardSprite;

    public NeutralSpriteCard(CardValue cv, Sprite s)
    {
        cardValue = cv;
        cardSprite = s;
    }
}

[CreateAssetMenu(menuName = "Scriptable/Sprite Deck")]
public class SOSpriteDeck : ScriptableObject
{
    public Sprite backCardSprite = null;
    public Sprite backCardColorSprite = null;
    public Sprite bentForwardSprite = null;
    public Sprite bentBackwardSprite = null;
    public Sprite skullGreySprite = null;
    public Sprite skullBlackSprite = null;
    public Sprite mysteryConstraint = null;
    public Sprite limboConstraint = null;
    public SpriteCard[] cards = null;
    public SpriteCard[] cardsBordered = null;
    public NeutralSpriteCard[] neutralCards = null;
    public NeutralSpriteCard[] neutralCardsBordered = null;
    public ConstraintSprite[] constraintSprites = null;
    public DaubMarks[] daubSprites = null;

    public Sprite GetMiniCardSprite(Card card, bool bordered = false)
    {
        for (int a = 0; a < cards.Length; a++)
        {
            if (cards[a].cardSuit == card.suit && cards[a].cardValue == card.value)
            {
                if (bordered == false)
                    return cards[a].cardSprite;

                return cardsBordered[a].cardSprite;
            }
        }

        return null;
    }

    /// <summary>
    /// Suit and value are treated as bit flags: a card matches when it shares at least one flag
    /// with each argument. A mask covering several values therefore returns the first card in array
    /// order that has any of them.
    /// </summary>
    public Sprite GetMiniCardSprite(Suit suit, CardValue value, bool bordered = false)
    {
        for (int a = 0; a < cards.Length; a++)
        {
            if ((cards[a].cardSuit & suit) > 0 && (cards[a].cardValue & value) > 0)
            {
                if (bordered == false)
                    return cards[a].cardSprite;

                return cardsBordered[a].cardSprite;
            }
        }

        return null;
    }

    public Sprite GetMiniCardSprite(CardValue value, bool bordered = false)
    {
        for (int a = 0; a < neutralCards.Length; a++)
        {
            // Only the lowest 13 bits of each value are compared, so higher bits on either side do
            // not prevent a match.
            if (((int)neutralCards[a].cardValue & 8191) == ((int)value & 8191))
            {
                if (bordered == false)
                    return neutralCards[a].cardSprite;

                return neutralCardsBordered[a].cardSprite;
            }
        }

        return null;
    }

    Sprite GetConstraintSprite(CardConstraint constraint)
    {
        foreach (ConstraintSprite constraintSprite in constraintSprites)
        {
            if (constraintSprite.constraint == constraint)
            {
                return constraintSprite.sprite;
            }
        }

        return null;
    }

    /// <summary>
    /// No constraint shows the card back. Otherwise a sprite assigned to that exact constraint
    /// wins, a value of All also shows the back, and anything else looks up the value-only sprite,
    /// which may be null.
    /// </summary>
    public Sprite GetMiniCardSpriteForConstraint(CardConstraint cardConstraint)
    {
        if (cardConstraint == CardConstraint.none)
        {
            return backCardSprite;
        }

        Sprite cardSprite = GetConstraintSprite(cardConstraint);
        if (cardSprite != null)
        {
            return cardSprite;
        }

        cardSprite = cardConstraint.value == CardValue.All ? backCardSprite : GetMiniCardSprite(cardConstraint.value);

        return cardSprite;
    }

    public Sprite GetCardDaubMarkSprite(Card card)
    {
        // Cards without a daub mark need no lookup.
        if (card.DaubMark == Daub.None)
            return null;

        for (int a = 0; a < daubSprites.Length; a++)
        {
            if (daubSprites[a].mark == card.DaubMark)
                return daubSprites[a].daubSprite;
        }

        return null;
    }

    public Sprite GetMysteryConstraintSprite()
    {
        return mysteryConstraint;
    }
}
