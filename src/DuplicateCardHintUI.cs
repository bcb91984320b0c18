using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Shows a mini sprite for each repeated card in a set, dimming the ones past the expected count
/// and sizing a banner behind them.
/// </summary>
public class DuplicateCardHintUI : MonoBehaviour {
    private const int EXPECTED_DUPLICATE_COUNT = 5;

    [SerializeField]
    private SOSpriteDeck m_cardSprites;

    [SerializeField]
    private List<Image> m_cardImages;

    [SerializeField]
    [Space]
    private Image m_backgroundBanner;

    [SerializeField, FloatRange.Options(0, 1, bounded = false)]
    private FloatRange m_bannerWidth;

    public void UpdateHint(Cards cards) {
        // Cleared each call so earlier hints do not count as seen.
        m_seenCardIds.Clear();

        int i = 0;
        foreach (Card card in cards) {
            // NOTE Every card whose id has already been seen earlier in the
            // set is a duplicate and gets added to the UI
            if (!m_seenCardIds.Add(card.id)) {
                m_cardImages[i].gameObject.SetActive(true);
                m_cardImages[i].sprite = m_cardSprites.GetMiniCardSprite(card, true);

                // The first five duplicates are fully opaque; later ones fade as i nears the image
                // count. With 8 images, i = 6 gives InverseLerp(8, 4, 6) = 0.5.
                float alpha = (i < EXPECTED_DUPLICATE_COUNT)
                    ? 1
                    : Mathf.InverseLerp(
                        m_cardImages.Count,
                        EXPECTED_DUPLICATE_COUNT - 1,
                        i);

                m_cardImages[i].color = m_cardImages[i].color.NewAlpha(alpha);

                i++;

                // Stops once every image is used; further duplicates are not shown.
                if (i >= m_cardImages.Count) {
                    break;
                }
            }
        }

        // Banner width follows the last shown index, from 0 to Count - 1; with no duplicates i - 1
        // is -1, which InverseLerp clamps to 0, the narrowest width.
        float bannerWidth = m_bannerWidth.Lerp(Mathf.InverseLerp(0, m_cardImages.Count - 1, i - 1));
        m_backgroundBanner.rectTransform.sizeDelta = m_backgroundBanner.rectTransform.sizeDelta.NewX(bannerWidth);

        // NOTE 'i' has been left at the end of the last visible card. This can
        // be used to disable all the card images from that point to the end of
        // the image list, disabling all non-visible cards.
        while (i < m_cardImages.Count) {
            m_cardImages[i].gameObject.SetActive(false);
            i++;
        }
    }

    private readonly HashSet<int> m_seenCardIds = new HashSet<int>();
}
