/*
 * Caches Spine atlas regions built from card sprites so each card image and material is loaded
 * once. A lazily created shared instance holds per-id tables split into plain and Marked cards,
 * and the indexer fills a slot on first use from the card's sprite and a material loaded from
 * Resources. GetSkullCard returns one of four skull regions built the same way on demand, and can
 * pin a random choice to a given Card object.
 */
using Spine;
using Spine.Unity.AttachmentTools;
using System.Collections.Generic;
using UnityEngine;
public class CardAtlasRegions : ScriptableObject
{
    private const string CardMaterialsBasePath = "Card Materials/";
    private const string BentCardMaterialsBasePath = "Bent Card Materials/";

    private const string SkullMaterialBasePath = "Card Materials/Card_Death_0";

    /// <summary>
    /// Indexed by card.id, so callers must pass cards with 0 &lt;= id &lt; c_cardsInDeck; a dud's
    /// id -1 falls outside.
    /// </summary>
    private readonly AtlasRegion[] cardAtlasRegions = new AtlasRegion[Cards.c_cardsInDeck];
    private readonly Material[] cardMaterials = new Material[Cards.c_cardsInDeck];

    private readonly AtlasRegion[] bentCardAtlasRegions = new AtlasRegion[Cards.c_cardsInDeck];
    private readonly Material[] bentCardMaterials = new Material[Cards.c_cardsInDeck];

    private readonly AtlasRegion[] skullAtlasRegions = new AtlasRegion[4];

    private static CardAtlasRegions _instance;
    /// <summary>
    /// Created with CreateInstance rather than loaded from an asset, so the tables start empty and
    /// fill as cards are requested.
    /// </summary>
    public static CardAtlasRegions instance =>
        _instance != null
            ? _instance
            : (_instance = CreateInstance<CardAtlasRegions>());

    public AtlasRegion this[Card card]
    {
        get
        {
            // Marked cards get their own tables because their sprite and material paths carry the
            // _Bent suffix.
            return card.isMarked
                ? bentCardAtlasRegions[card.id] ?? (bentCardAtlasRegions[card.id] = GetAtlasRegionForSprite(card))
                : cardAtlasRegions[card.id] ?? (cardAtlasRegions[card.id] = GetAtlasRegionForSprite(card));
        }
    }

    private AtlasRegion GetAtlasRegionForSprite(Card card)
    {
        return CardSprites.GetSpriteForCard(card).ToAtlasRegionPMAClone(GetMaterialForCard(card));
    }

    private Material GetMaterialForCard(Card card)
    {
        if (!card.isMarked)
        {
            // A plain card whose materialPath is "Card_H_05_Material" loads "Card
            // Materials/Card_H_05_Material".
            return cardMaterials[card.id] != null
                ? cardMaterials[card.id]
                : cardMaterials[card.id] = Resources.Load<Material>(CardMaterialsBasePath + card.materialPath);
        }

        return bentCardMaterials[card.id] != null
            ? bentCardMaterials[card.id]
            : bentCardMaterials[card.id] = Resources.Load<Material>(BentCardMaterialsBasePath + card.materialPath);
    }

    /// <summary>
    /// Keyed by Card reference, since Card does not override equality, so two Card objects with the
    /// same id can get different skulls.
    /// </summary>
    private readonly Dictionary<Card, AtlasRegion> m_skullCache = new Dictionary<Card, AtlasRegion>();

    public AtlasRegion GetSkullCard(Card card = null)
    {
        if (card != null)
        {
            if (m_skullCache.ContainsKey(card))
            {
                return m_skullCache[card];
            }

            // Use the shared instance's table rather than this one's, so that there's only one cached cache
            var cacheToCreateCard = instance.GetSkullCard();

            // Once stored, this card gets the same skull on every later call on this instance.
            m_skullCache.Add(card, cacheToCreateCard);
            return cacheToCreateCard;
        }

        const int SKULL_VARIATION_COUNT = 4;
        // Yields 0 to 3; names use index + 1, so index 0 loads sprite "Card_Death_1" and material
        // "Card Materials/Card_Death_01_Material".
        int index = Random.Range(0, SKULL_VARIATION_COUNT);
        var vari = skullAtlasRegions[index];
        if (vari == null)
        {
            var skullSprite = CardSprites.GetSkullSprite(string.Format("Card_Death_{0}", index + 1));
            var skullMaterial = Resources.Load<Material>($"{SkullMaterialBasePath}{index + 1}_Material");
            vari = skullSprite.ToAtlasRegionPMAClone(skullMaterial);
            skullAtlasRegions[index] = vari;
        }
        return vari;
    }
}
