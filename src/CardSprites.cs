/*
 * Maps cards to sprites. The instance methods copy each card's sprite onto a serialized list of
 * renderers. The static helpers load a sprite atlas from Resources and look a sprite up by its
 * path, using the bent atlas for marked cards. Either helper returns null when its atlas cannot be
 * loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;

[System.Serializable]
public class CardSprites
{
    public List<SpriteRenderer> spriteRenderers;

    private const string CARD_SPRITE_ATLAS_PATH = "Card Sprites";
    private const string BENT_CARD_SPRITE_ATLAS_PATH = "Bent Card Sprites";

    public void UpdateSprites(Cards cards)
    {
        UpdateSprites(cards, 0, cards.Count);
    }

    public void UpdateSprites(Cards cards, int start, int count)
    {
        // The requested range must match the renderer count exactly, or nothing is changed and an
        // error is logged; with 5 renderers and a count of 4, no renderer is updated.
        if (count != spriteRenderers.Count)
        {
            Debug.LogError("Failed to update card sprites due to count mismatch.");
            return;
        }
        for (int i = 0; i < count; i++)
        {
            // Renderer i shows card start + i, so the renderers map onto one contiguous slice of
            // the cards.
            spriteRenderers[i].sprite = cards[start + i, false].sprite;
        }
    }

    public static Sprite GetSpriteForCard(Card card)
    {
        var atlas = Resources.Load<SpriteAtlas>(card.isMarked ? BENT_CARD_SPRITE_ATLAS_PATH : CARD_SPRITE_ATLAS_PATH);
        if (atlas == null)
        {
            return null;
        }
        return atlas.GetSprite(card.spritePath);
    }

    public static Sprite GetSkullSprite(string path)
    {
        var atlas = Resources.Load<SpriteAtlas>(CARD_SPRITE_ATLAS_PATH);
        
        if (atlas == null)
        {
            return null;
        }
        return atlas.GetSprite(path);
    }
}
