/*
 * Undaubs cards so that no more than a set number stay daubed. Black and red daubs are counted
 * against their own maxima, or combined against sharedMax when shareMax is set, and a negative
 * maximum disables a limit. With undoIncorrectDaubs, any card not daubed correctly is undaubed
 * first and left out of the counts.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Undaub Cards")]
    class UndaubCards : Direction
    {
        [SerializeField] private CardsVar cards;
        [SerializeField] private bool undoIncorrectDaubs;
        [SerializeField] private IntRef maxBlackDaubed;
        [SerializeField] private IntRef maxRedDaubed;
        [SerializeField] private bool shareMax;
        [SerializeField] private IntRef sharedMax;

        public override void Start()
        {
            int blackDaubed = 0;
            int redDaubed = 0;

            foreach (var card in cards.value)
            {
                if (undoIncorrectDaubs && !card.isDaubedCorrectly)
                {
                    card.Undaub();
                    // Skipping the rest keeps a wrongly daubed card out of both counts.
                    continue;
                }

                if (card.isBlackDaubed)
                {
                    blackDaubed += 1;
                    // The count includes the card being checked, so maxBlackDaubed 0 undaubs every
                    // black-daubed card.
                    if (!shareMax && maxBlackDaubed >= 0 && blackDaubed > maxBlackDaubed)
                    {
                        card.Undaub();
                    }
                }

                if (card.isRedDaubed)
                {
                    redDaubed += 1;
                    if (!shareMax && maxRedDaubed >= 0 && redDaubed > maxRedDaubed)
                    {
                        card.Undaub();
                    }
                }

                // Cards undaubed earlier still add to the totals, so once the combined count
                // passes sharedMax, every later card reaches Undaub.
                if (shareMax && sharedMax >= 0 && (blackDaubed + redDaubed) > sharedMax)
                {
                    card.Undaub();
                }
            }

            Stop();
        }
    }
}
