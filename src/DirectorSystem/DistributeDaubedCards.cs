using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Distribute Daubed Cards")]
    class DistributeDaubedCards : Direction
    {
        /// <summary>
        /// The deck to stack; daubed cards are pulled out of it and it is rebuilt with the chosen
        /// order placed on top.
        /// </summary>
        [SerializeField] private CardsVar cards;
        [SerializeField] private TableDataRef table;
        [SerializeField] private TalkerRef blackTarget;
        [SerializeField] private TalkerRef redTarget;
        [SerializeField] private IntRef handSize;
        [SerializeField] private IntRef maxDaubedPairs;

        private const int DEAL_START_OFFSET = 0;

        struct Bucket
        {
            public int undaubedCount;

            public Bucket(int undaubedCount)
            {
                this.undaubedCount = undaubedCount;
            }
        }

        /// <summary>
        /// Rebuilds the deck so daubed cards land at dealing positions, shuffled undaubed filler
        /// goes between them, and at most maxDaubedPairs of each colour are used.
        /// </summary>
        public override void Start()
        {
            int numController = table.value.seats.Length;

            // How many undaubed cards are we using.
            int undaubedCardsNeeded = numController * handSize;

            // Cards dealt to the other seats between two cards for the same seat.
            int dealStride = numController - 1;

            int numBlackDaubed = 0;
            int numRedDaubed = 0;

            Cards daubedCards = new Cards();

            // Collect daubed cards to be dealt in order - advantage 
            for (int i = 0; i < cards.value.Count;)
            {
                // Stops once both colours could have supplied their quota, e.g. maxDaubedPairs 2
                // caps this at 4 cards.
                if (daubedCards.Count >= 2 * maxDaubedPairs)
                {
                    break;
                }

                if (cards.value[i].isBlackDaubed && numBlackDaubed < maxDaubedPairs)
                {
                    daubedCards.Add(cards.value.Take(i));
                    ++numBlackDaubed;
                }
                else if (cards.value[i].isRedDaubed && numRedDaubed < maxDaubedPairs)
                {
                    daubedCards.Add(cards.value.Take(i));
                    ++numRedDaubed;
                }
                else
                {
                    ++i;
                }
            }

            daubedCards.Shuffle();

            // daubedCards[0] is only read when at least one daubed card was found.
            Talker daubedTarget = daubedCards.Count == 0 || daubedCards[0].isBlackDaubed ? blackTarget.value : redTarget.value;

            // Adding numController first keeps the modulo non-negative if the position is below
            // zero.
            int targetSeatIndex = (numController + table.value.GetTalkerPosition(daubedTarget)) % numController;

            //  The offset to where the daubed-daubed card might end up at the END of the cards (back round).
            int dealOffset = (numController - 1) - targetSeatIndex;

            // The shuffle runs after the daubed cards are taken, so only the remaining cards are
            // mixed.
            cards.value.Shuffle();

            int undaubedCardsNeededRemaining = undaubedCardsNeeded - daubedCards.Count;

            Cards undaubedCards = new Cards();

            for (int i = 0; i < cards.value.Count; i++)
            {
                if (!cards.value[i].isBlackDaubed && !cards.value[i].isRedDaubed)
                {
                    undaubedCards.Add(cards.value.Take(i--));
                    if (undaubedCards.Count >= undaubedCardsNeededRemaining) break;
                }
            }

            int undaubedInDischargePile = undaubedCards.Count;

            // Bucket 0 holds filler with no daubed card after it; each later bucket ends in one
            // daubed card.
            Bucket[] undaubedInGameBuckets = new Bucket[daubedCards.Count + 1];

            int undaubedNeededForSubsequentRounds = 0;

            if(daubedCards.Count > 0)
            {
                undaubedInGameBuckets[0] = new Bucket(DEAL_START_OFFSET);

                for (int i = 1; i < daubedCards.Count; i++)
                {
                    undaubedInGameBuckets[i] = new Bucket(dealStride);
                }

                undaubedInGameBuckets[daubedCards.Count] = new Bucket(dealOffset);

                // Example: 3 daubed cards, stride 3 and offset 2 need (3 - 1) * 3 + 2 = 8 fixed
                // filler cards.
                undaubedNeededForSubsequentRounds = ((daubedCards.Count - 1) * dealStride) + dealOffset;
            }
            else
            {
                undaubedInGameBuckets[0] = new Bucket(DEAL_START_OFFSET);
            }


            // What remains is spare filler that can be scattered among the buckets.
            undaubedInDischargePile -= undaubedNeededForSubsequentRounds;

            // With too little filler, every taken card is returned to the deck and the step ends
            // with no stacking.
            if (undaubedInDischargePile < 0)
            {
                // We have insufficient cards.
                //   Should escape with error logs, but just going to smooth it over for now.

                cards.value.CollectFrom(new[] { daubedCards, undaubedCards });

                Stop();
                return;
            }

            // Randomly distribute the remaining undaubed cards.
            while (undaubedInDischargePile > 0)
            {
                // RandInt is used with an exclusive upper bound here, so any bucket, including the
                // last, can be picked.
                undaubedInGameBuckets[Util.RandInt(0, undaubedInGameBuckets.Length)].undaubedCount++;
                undaubedInDischargePile--;
            }

            // Collect back to front, from undaubed to daubed.
            for (int i = undaubedInGameBuckets.Length - 1; i >= 0; i--)
            {
                for (int j = 0; j < undaubedInGameBuckets[i].undaubedCount; j++)
                {
                    cards.value.Add(undaubedCards.Take(undaubedCards.Count - 1));
                }

                // Avoid collecting a daubed card at index 0 (it is to distribute any remaining undaubed cards). 
                if(i != 0)
                {
                    cards.value.Add(daubedCards.Take(daubedCards.Count - 1));
                }
            }

            Stop();
        }
    }
}
