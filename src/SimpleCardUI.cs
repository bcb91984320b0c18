/*
 * Shows one mini card sprite for a constraint: the exact suit-and-value sprite when the constraint
 * is fully specific, and otherwise a sprite that depicts the constraint.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleCardUI : MonoBehaviour
{
    [SerializeField]
    private SOSpriteDeck cardSprites;
    [SerializeField]
    private Image cardRenderer;

    public void ShowHint(CardConstraint cardConstraint)
    {
        Sprite cardSprite = cardConstraint.IsTotallySpecific
            ? cardSprites.GetMiniCardSprite(cardConstraint.suit, cardConstraint.value, true)
            : cardSprites.GetMiniCardSpriteForConstraint(cardConstraint);
        cardRenderer.sprite = cardSprite;
    }
}
