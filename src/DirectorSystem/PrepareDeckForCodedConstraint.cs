namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Prepare Deck For Coded Constraint")]
    class PrepareDeckForCodedConstraint : Direction
    {
        [UnityEngine.SerializeField] private StackConstraintsRef codeConstraint;
        [UnityEngine.SerializeField] private CardsVar deck;
        [UnityEngine.SerializeField] private IntVar midRigIndex;

        /// <summary>
        /// Expects the constraint set to give constraints at indices 0 and 1.
        /// </summary>
        public override void Start()
        {
            CardConstraint constraint1 = codeConstraint.value.GetConstraint(0);
            CardConstraint constraint2 = codeConstraint.value.GetConstraint(1);
            midRigIndex.value = Cards.RandomMiddleOfDeckIndex(deck);

            //1. First choose something to satisfy the first constraint.
            if (!codeConstraint.value.TrySatisfaction(deck, true))
            {
                // Stop does not return here, so the steps below still run on a failed
                // satisfaction.
                Stop();
            }
            //2. Shuffle the deck so that we don't know for certain what card will be bottom two.
            Cards.ShuffleHandInDeck(deck, 1, 0, 2);
            //3. Reveal last card and remove it from the deck.
            Card constraint1Card = deck.value.Take(deck.value.Count - 1);
            //4. Next get one of them to not satisfy second constraint to use as the opp card.
            CardConstraint oppCardConstraint = constraint1.IsSatisfiedByCard(deck.value[0, true]) ? constraint2 : constraint1;
            Cards.ShuffleHandInDeck(deck, 1, 0, 2); //Doing this straight away means they cannot be sure it came from either end.
            // When both constraints are the same, the card chosen as the opponent's card is not
            // changed.
            if (constraint1 != constraint2)
            {
                for (int i = 0; i < deck.value.Count; i++)
                {
                    if (!oppCardConstraint.IsSatisfiedByCard(deck.value[i, false]))
                    {
                        // Puts a card that fails the opponent constraint at the end, so
                        // that step 5 moves it to the front.
                        deck.value.SwapCardsAt(i, deck.value.Count - 1);
                        break;
                    }
                }
            }
            //5. Move the last card to the front of the deck.
            deck.value.Insert(0, deck.value.Take(deck.value.Count - 1));
            //6. Finally put the that first selected card in the middle.
            deck.value.Insert(midRigIndex, constraint1Card);
            Stop();
        }
    }
}
