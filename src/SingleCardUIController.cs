/*
 * Initialise stores a slot's constraint and display options, and each later UpdateCardUI call
 * shows the assigned card with an optional tick or cross for whether that card satisfies the
 * constraint. A none constraint blanks both sprites in either call. Initialise must run first,
 * because UpdateCardUI reads the options it stored.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controller for the UI depicting the status of a single type of card.
/// Displays the constraint that the card represents and feedback on the assigned card.
/// </summary>
public class SingleCardUIController : MonoBehaviour
{
    [SerializeField]
    private SOSpriteDeck miniCards;
    [SerializeField]
    private CardUI cardUI;

    private CardConstraint m_cardConstraint;
    private bool m_hasAssignedCard;
    private bool m_displayFeedback;
    private bool m_mysteryConstraint;

    [Header("Feedback Sprites")]
    [SerializeField]
    private Sprite feedbackTick;
    [SerializeField]
    private Sprite feedbackCross;

    public bool HasAssignedCard => m_hasAssignedCard;    

    public void Initialise(CardConstraint cardConstraint, bool displayConstraint = false, bool displayFeedback = true, bool mysteryConstraint = false)
    {
        m_hasAssignedCard = false;
        m_cardConstraint = cardConstraint;
        m_displayFeedback = displayFeedback;
        m_mysteryConstraint = mysteryConstraint;
        // A none constraint clears the slot before the display options are applied, but the
        // options are still stored for later updates.
        if (m_cardConstraint == CardConstraint.none)
        {
            cardUI.SetSprites(null, null);
            return;
        }

        if (displayConstraint)
        {
            Sprite constraintSprite = mysteryConstraint
                ? miniCards.GetMysteryConstraintSprite()
                : miniCards.GetMiniCardSpriteForConstraint(cardConstraint);
            cardUI.SetSprites(constraintSprite, null);
        }
        else
        {
            cardUI.SetSprites(null, null);
        }
    }

    public void UpdateCardUI(Card card, bool fade = false, bool limbo = false)
    {
        // Set before the none check, so a none slot still reports an assigned card.
        m_hasAssignedCard = true;
        if(m_cardConstraint == CardConstraint.none)
        {
            cardUI.SetSprites(null, null);
            return;
        }

        Sprite feedbackSprite = m_displayFeedback
            ? (m_cardConstraint.IsSatisfiedByCard(card) ? feedbackTick : feedbackCross)
            : null;

        if(m_mysteryConstraint)
        {
            cardUI.SetSprites(miniCards.GetMiniCardSprite(card), feedbackSprite);
        }
        else if(limbo)
        {
            // In limbo, a card that fails the constraint is shown as the black skull instead of
            // its own face, while the feedback sprite is still chosen as above.
            cardUI.SetSprites((m_cardConstraint.IsSatisfiedByCard(card) ? miniCards.GetMiniCardSprite(card) : miniCards.skullBlackSprite), feedbackSprite);            
        }
        else
        {
            cardUI.SetSprites(miniCards.GetMiniCardSprite(card), feedbackSprite);
        }

        // The fade runs after the sprites are assigned, so the newly shown card is the one that
        // goes to zero opacity.
        if (fade) cardUI.SetOpacity(0f, 1);
    }
}
