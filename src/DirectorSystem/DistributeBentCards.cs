/*
 * Rearranges a deck so bent cards land in planned places when dealt around the table. It pulls up
 * to maxBentPairs forward-bent and backward-bent cards out, shuffles the rest, and gathers enough
 * unbent cards to make up the dealt total. Backward-bent cards split the plan into buckets of
 * unbent cards sized by seat spacing; forward-bent cards are placed into buckets and spaced out
 * inside them through child buckets. The pieces are then appended back onto the deck, last bucket
 * first. If there are too few cards, everything is put back unarranged.
 */
using UnityEngine;

namespace DirectorSystem {
    [CreateDirectionMenu("Cards/Distribute Bent Cards")]
    class DistributeBentCards : Direction {

        [SerializeField]
        CardsVar cards                     = default;
        [SerializeField]
        TableDataRef table                 = default;
        [SerializeField]
        TalkerRef target                   = default;
        [SerializeField]
        IntRef handSize                    = default;
        [SerializeField]
        IntRef maxBentPairs                = default;
        [SerializeField]
        bool willAddStolenHighCardAbove = true;

        /// <summary>
        /// At least this many unbent cards sit between two forward-bent cards in the same bucket.
        /// </summary>
        const int FORWARD_BEND_SPACING = 1;
        const int DEAL_START_OFFSET = 1;
        
        public override void Start() {
            
            int seatCount = table.value.seats.Length;
            // The seat just before the target, wrapping round: with 4 seats and the target at
            // position 0, (4 + 0 - 1) % 4 = 3. Adding seatCount keeps the sum non-negative.
            int dealer = (seatCount + (table.value.GetTalkerPosition(target)-1)) % seatCount;

            // Total cards dealt: for example, 4 seats with handSize 5 gives 20, or 19 when the
            // stolen high card is added above.
            int     initialHandSize = seatCount * handSize;
            if(willAddStolenHighCardAbove) initialHandSize--;
            // Unbent cards between two cards dealt to the same seat, for example 3 at a 4-seat
            // table.
            int     forwardSpacing  = seatCount - 1;
            // Cards left in the round after the dealer's seat; with 4 seats and dealer 3 this is 4
            // - 4 = 0.
            int     lastBucketSize  = seatCount - (dealer + DEAL_START_OFFSET);

            Cards forwardBentCards = new Cards();
            Cards backwardBentCards = new Cards();
            // i advances only when a card is skipped, because Take removes index i and shifts the
            // next card into it. The loop ends when both piles reach maxBentPairs or the deck runs
            // out.
            for(int i = 0; i < cards.value.Count && (forwardBentCards.Count < maxBentPairs || backwardBentCards.Count < maxBentPairs); ) {
                if(cards.value[i].isBentForwards && forwardBentCards.Count < maxBentPairs)
                    forwardBentCards.Add(cards.value.Take(i));
                else if (cards.value[i].isBentBackwards && backwardBentCards.Count < maxBentPairs) 
                    backwardBentCards.Add(cards.value.Take(i));
                else
                    ++i;
            }
            cards.value.Shuffle();

            // Unbent cards needed to reach the dealt total once the bent cards are counted.
            int unbentCount = initialHandSize - backwardBentCards.Count - forwardBentCards.Count;
            Cards unbentCards = new Cards();
            for(int i=0; i < cards.value.Count; ++i) {
                if (!cards.value[i].isBentBackwards && !cards.value[i].isBentForwards)
                {
                    unbentCards.Add(cards.value.Take(i--));
                    // Take shifts the deck down, so i steps back to revisit the shifted card.
                    if (unbentCards.Count >= unbentCount) break;
                }
            }
            // This can be less than wanted if the deck runs short; later steps work from the
            // number actually found.
            unbentCount = unbentCards.Count;

            // There is one bucket before each backward-bent card plus one after the last, so each
            // backward card sits between two neighbouring buckets.
            Bucket[] buckets = new Bucket[backwardBentCards.Count+1];
            int extraBucketUnbentSpacing = willAddStolenHighCardAbove ? forwardSpacing : 0;
            int assignedUnbentCount = 0;
            if(backwardBentCards.Count > 0) {
                // The first bucket reserves a full seat spacing only when the stolen card is
                // added. Middle buckets reserve seatCount - 1 and the last bucket reserves the
                // cards left after the dealer. Example: 4 seats, dealer 3, 2 backward cards and
                // the stolen card give sizes 3, 3 and 0, so 6 unbent cards are assigned.
                buckets[0] = new Bucket(extraBucketUnbentSpacing);
                for(int i = 1; i < backwardBentCards.Count; ++i)
                    buckets[i] = new Bucket(forwardSpacing);
                buckets[backwardBentCards.Count] = new Bucket(lastBucketSize);
                assignedUnbentCount = extraBucketUnbentSpacing + (backwardBentCards.Count-1) * forwardSpacing + lastBucketSize;
            } else {
                buckets[0] = new Bucket(0);
            }

            // unbentCount now counts free unbent cards. It may go negative as long as forward-bent
            // cards can make up the shortfall by replacing reserved slots.
            unbentCount -= assignedUnbentCount;
            if(unbentCount + forwardBentCards.Count < 0) {
                // There are too few cards to fill the reserved spacing, so every pulled card goes
                // back to the deck and the step ends without arranging.
                cards.value.CollectFrom(forwardBentCards, backwardBentCards, unbentCards);
                Stop();
                return;
            }

            for(int i = 0; i < forwardBentCards.Count; ++i) {
                // Each forward card tries the buckets in cyclic order from a random start.
                int startIndex = Util.RandInt(0, buckets.Length);
                bool foundBucket = false;
                for(int j = 0; j < buckets.Length; ++j) {
                    int index = (startIndex + j) % buckets.Length;
                    // The first choice turns a reserved unbent slot into this forward card and
                    // returns one unbent card to the free pool.
                    if(buckets[index].unbentCount > 0 && buckets[index].CanReplaceUnbentWithForwardBent()) {
                        ++buckets[index].forwardBentCount;
                        --buckets[index].unbentCount;
                        ++unbentCount;
                        foundBucket = true;
                        break;
                    }
                    // Otherwise the forward card joins the bucket together with one free unbent
                    // card from the pool for its spacing.
                    if(unbentCount > 0) {
                        --unbentCount;
                        ++buckets[index].unbentCount;
                        ++buckets[index].forwardBentCount;
                        foundBucket = true;
                        break;
                    }
                }
                // No bucket could take the card, so the pulled cards are returned to the deck and
                // the step ends.
                if(!foundBucket) {
                    Stop();
                    cards.value.CollectFrom(forwardBentCards, backwardBentCards, unbentCards);
                    return;
                }
            }

            // Remaining free unbent cards go to random buckets.
            for(; unbentCount > 0; --unbentCount) {
                ++buckets[Util.RandInt(0, buckets.Length)].unbentCount;
            }

            // A bucket with f forward cards needs f + 1 child buckets; that is at most 2f, so
            // twice the total forward count is always enough.
            ChildBucket[] childBuckets = new ChildBucket[forwardBentCards.Count*2];
            int nextChildBucketStartIndex = 0;
            for(int i = 0; i < buckets.Length; ++i) {
                if(buckets[i].forwardBentCount > 0) {
                    int currChildBucketStart = nextChildBucketStartIndex;
                    nextChildBucketStartIndex += buckets[i].forwardBentCount + 1;
                    buckets[i].childBucketsStartIndex = currChildBucketStart;
                    // The outer child buckets start empty and the inner ones hold the minimum
                    // spacing, so forward-bent cards never sit next to each other.
                    childBuckets[currChildBucketStart] = new ChildBucket(0);
                    for(int j = 1; j < buckets[i].forwardBentCount; ++j) {
                        childBuckets[currChildBucketStart+j] = new ChildBucket(FORWARD_BEND_SPACING);
                    }
                    childBuckets[currChildBucketStart+buckets[i].forwardBentCount] = new ChildBucket(0);

                    // These are the unbent cards left after the f - 1 spacing cards, spread at
                    // random over the child buckets. Example: a bucket with 5 unbent and 2 forward
                    // cards has 3 child buckets starting at 0, 1 and 0, and 4 cards to spread.
                    int bucketSize = buckets[i].unbentCount - (buckets[i].forwardBentCount-1);
                    int bucketRange = buckets[i].forwardBentCount+1;
                    for(int j = 0; j < bucketSize; ++j) {
                        ++childBuckets[Util.RandInt(currChildBucketStart, currChildBucketStart + bucketRange)].size;
                    }
                }
            }

            // The deck is built back to front: buckets run from last to first, and so do the child
            // buckets within each. Each card is taken from the end of its pile and appended to the
            // deck, with a forward card between child buckets and a backward card between buckets.
            for(int i = (buckets.Length-1); i >= 0; --i) {
                if(buckets[i].forwardBentCount > 0) {
                    for(int j = (buckets[i].forwardBentCount+1-1); j >= 0; --j) {

                        for(int k = 0; k < childBuckets[buckets[i].childBucketsStartIndex + j].size; ++k) {
                            cards.value.Add(unbentCards.Take(unbentCards.Count-1));
                        }

                        if(j != 0) {
                            cards.value.Add(forwardBentCards.Take(forwardBentCards.Count-1));
                        }
                    }
                } else {
                    for(int j=0; j < buckets[i].unbentCount; ++j) {
                        cards.value.Add(unbentCards.Take(unbentCards.Count-1));
                    }
                }
                if(i != 0) {
                    cards.value.Add(backwardBentCards.Take(backwardBentCards.Count-1));
                }
            }

            Stop();
        }

        /// <summary>
        /// A planned section of the deck between backward-bent cards. The counts are planned
        /// numbers of cards, and childBucketsStartIndex points into the child bucket array.
        /// </summary>
        struct Bucket {
            public int unbentCount;
            public int forwardBentCount;
            public int childBucketsStartIndex;

            public Bucket(int unbentCount) {
                this.unbentCount = unbentCount;
                forwardBentCount = 0;
                childBucketsStartIndex = 0;
            }

            /// <summary>
            /// Reduces to unbentCount &gt; forwardBentCount: after one unbent card is swapped for a
            /// forward card, each gap between forward cards still has an unbent card.
            /// </summary>
            public bool CanReplaceUnbentWithForwardBent() {
                int unbentSpacingForNewForwardBend = forwardBentCount + 1;
                int unbentSubtractedForNewForwardBend = unbentCount - 1;
                return (unbentSpacingForNewForwardBend - 1) <= unbentSubtractedForNewForwardBend;
            }
        }

        /// <summary>
        /// A run of unbent cards between forward-bent cards inside one bucket.
        /// </summary>
        struct ChildBucket {
            public int size;
            public ChildBucket(int size) {
                this.size = size;
            }
        }

    }
}
