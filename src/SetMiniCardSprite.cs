/*
 * Each time the object is enabled, shows the mini card sprite for the configured suit and value on
 * whichever of SpriteRenderer and Image is present. Awake caches both components before OnEnable
 * reads them.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetMiniCardSprite : MonoBehaviour
{
    [SerializeField]
    private SOSpriteDeck spriteDeck;

    [SerializeField]
    private SuitRef suit;

    [SerializeField]
    private CardValueRef value;

    private SpriteRenderer m_spriteRenderer;
    private Image m_image;

    private void Awake()
    {
        OnValidate();
        m_spriteRenderer = GetComponent<SpriteRenderer>();
        m_image = GetComponent<Image>();
    }

    private void OnEnable()
    {
        // When spriteDeck is unassigned the sprite is null, and that null is still assigned below,
        // which blanks the display.
        Sprite sprite = ObjectExtensions.Ref(spriteDeck)?.GetMiniCardSprite((Suit)suit, (CardValue)value, false);

        // An object may have one, both or neither of the two components; only those present are
        // updated.
        if (m_spriteRenderer != null)
            m_spriteRenderer.sprite = sprite;

        if (m_image != null)
            m_image.sprite = sprite;
    }

    private void OnValidate()
    {
        _ = GetComponent<SpriteRenderer>() == null;
        _ = GetComponent<Image>() == null;
    }
}
