/*
 * Moves cards that pass each configured constraint into the deck positions picked out by an offset
 * and stride counted from the end of the deck, then optionally marks card states and logs the
 * result. Start builds the list of target indices, reorders it, and walks the constraints in list
 * order. For each constraint it scans the deck from the end downward, putting each candidate into
 * rigCard so the constraint's BoolRef can test it, and swaps passing cards into the next unused
 * slot. The slot counter and the set of stacked card ids are shared by all constraints, so later
 * constraints take the slots that are left and never re-stack a card. Stop is called at the end of
 * Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Multi-Rigged Stack")]
    class MultiRiggedStack : Direction
    {
        /// <summary>
        /// Deck worked on in place; its last index is treated as the first position dealt.
        /// </summary>
        [SerializeField] private CardsVar deck;
        [SerializeField] private IntRef countToDeal;
        /// <summary>
        /// Offset, in positions from the end of the deck, of the first target slot.
        /// </summary>
        [Tooltip("countToRig many cards will be rigged, spread randomly between countToDeal many positions.")]
        [SerializeField] private IntRef dealOffset;
        /// <summary>
        /// Gap between consecutive target slots.
        /// </summary>
        [SerializeField] private IntRef dealStride;
        /// <summary>
        /// Receives each card under test before its constraint is read.
        /// </summary>
        [Tooltip("Should be passed to 'constraint' as the card being tested to be stacked.")]
        [SerializeField] private CardVar rigCard;
        [SerializeField] private bool shuffleFirst;
        /// <summary>
        /// When set, card states are written after stacking.
        /// </summary>
        [SerializeField] private bool trackRigging;
        [SerializeField] private List<Constraint> constraints;

        public override void Start()
        {
            Debug.Log(
                $"[{nameof(MultiRiggedStack)}:{name}] Start | countToDeal={countToDeal.value} | dealOffset={dealOffset.value} | dealStride={dealStride.value}");
            int totalCountToRig = 0;
            Cards refDeck = deck.value;
            // Shuffling happens before slot indices are built, so the slots refer to the shuffled
            // order.
            if (shuffleFirst) refDeck.Shuffle();
            List<int> rigPositions = new List<int>();
            for (int dealMod = 0; dealMod < countToDeal; dealMod++)
            {
                // Example: Count 52, dealOffset 0, dealStride 4, countToDeal 3 gives slots 51, 47
                // and 43. Every slot lies inside the deck only while dealOffset + (countToDeal -
                // 1) * dealStride is at most Count - 1.
                rigPositions.Add((refDeck.Count - 1) - (dealOffset + dealMod * dealStride));
            }

            // Slots are later used in list order, so this reordering decides which slot each
            // stacked card lands in.
            rigPositions.FSShuffle();

            // Ids of cards already stacked, kept across all constraints so a stacked card is not
            // tested again.
            HashSet<int> consumed = new HashSet<int>();

            // Next free slot, shared by every constraint; it ends equal to the number of cards
            // stacked.
            int rigPositionIndex = 0;
            for (int constraintIndex = 0; constraintIndex < constraints.Count; constraintIndex++)
            {
                int rigCount = 0;
                Constraint constraint = constraints[constraintIndex];
                // An entry with no BoolRef is skipped, and its countToRig is not added to the
                // total.
                if (constraint.constraint == null)
                {
                    continue;
                }

                Debug.Log($"[{nameof(MultiRiggedStack)}:{name}] Constraint #{constraintIndex}: countToRig={constraint.countToRig}");
                totalCountToRig += constraint.countToRig;
                // Scans from the end of the deck, so cards nearest the dealt end are tried first.
                for (int deckIndex = (refDeck.Count - 1); deckIndex >= 0; deckIndex--)
                {
                    if (consumed.Contains(refDeck[deckIndex, false].id))
                    {
                        continue;
                    }
                    // Must be set before constraint.value is read, because that value is evaluated
                    // against this card.
                    rigCard.value = refDeck[deckIndex, false];
                    // Compares the shared slot index to the number of slots, so once every slot is
                    // used no further cards are stacked.
                    if (rigPositionIndex < rigPositions.Count && constraint.constraint.value)
                    {
                        Debug.Log($"[{nameof(MultiRiggedStack)}:{name}] - Stacking {refDeck[deckIndex, false]} at rigIndex = #{rigCount} | rigPosition = {rigPositions[rigPositionIndex]}");
                        int newPosition = rigPositions[rigPositionIndex];
                        rigPositionIndex++;
                        rigCount++;
                        Card stackCard = refDeck[deckIndex, false];
                        // Swaps the passing card with whatever sits in the slot, so no card is
                        // lost or duplicated.
                        refDeck[deckIndex, false] = refDeck[newPosition, false];
                        refDeck[newPosition, false] = stackCard;
                        consumed.Add(stackCard.id);
                    }

                    // Checked after the stacking step, so scanning stops as soon as rigCount
                    // reaches this constraint's countToRig.
                    if (rigCount >= constraint.countToRig)
                    {
                        Debug.Log($"[{nameof(MultiRiggedStack)}:{name}] - Stacked {rigCount} cards for constraint #{constraintIndex}");
                        break;
                    }
                }
            }

            if (trackRigging)
            {
                // Marks the positions between slots as Stacked. With stride 4, offset 0 and count
                // 3, spreadIndex 1-3, 5-7 and 9-11 are marked, which are deck indices 50-48, 46-44
                // and 42-40.
                for (int spreadIndex = 0; spreadIndex < (countToDeal * dealStride); spreadIndex++)
                {
                    if (spreadIndex % dealStride != dealOffset)
                    {
                        refDeck[refDeck.Count - 1 - spreadIndex, false].SetState(CardState.Stacked);
                    }
                }
                for (int rigIndex = 0; rigIndex < rigPositions.Count; rigIndex++)
                {
                    // The first totalCountToRig slots in list order become Rigged and the rest
                    // Normal. With three slots and a requested total of 2, slots 0 and 1 are
                    // Rigged. This uses the requested counts, not the number of cards actually
                    // stacked.
                    refDeck[rigPositions[rigIndex], false].SetState(rigIndex < totalCountToRig  ? CardState.Rigged : CardState.Normal);
                }
            }

            var stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append($"[{nameof(MultiRiggedStack)}:{name}] Outcome: {rigPositionIndex} cards rigged.\n");
            for (int rigIndex = 0; rigIndex < rigPositions.Count; rigIndex++)
            {
                stringBuilder.Append($"{rigIndex}: {refDeck[rigPositions[rigIndex], false]}\n");
            }
            Debug.Log(stringBuilder.ToString());

            Stop();
        }

        /// <summary>
        /// One rigging rule: how many cards to stack and the condition, read against rigCard, that
        /// a card must pass.
        /// </summary>
        [Serializable]
        private struct Constraint
        {
            public IntRef countToRig;
            public BoolRef constraint;
        }
    }
}
