namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Prepare Hand And Card For Coded Constraint")]
    class PrepareHandAndCardForCodedConstraint : Direction
    {
        [UnityEngine.SerializeField] private StackConstraintsRef codeConstraint;
        [UnityEngine.SerializeField] private CardsVar deck;
        [UnityEngine.SerializeField] private CardsVar hand;
        [UnityEngine.SerializeField] private CardVar otherCodedCard;
        [UnityEngine.SerializeField] private BoolRef maintainOrderOfCodeConstraint;

        /// <summary>
        /// Expects the constraint set to give constraints at indices 0 and 1.
        /// </summary>
        public override void Start()
        {
            CardConstraint constraint1 = codeConstraint.value.GetConstraint(0);
            CardConstraint constraint2 = codeConstraint.value.GetConstraint(1);

            //1. First choose something to satisfy the first constraint.
            if (!codeConstraint.value.TrySatisfaction(deck, true))
            {
                // Stop does not return here, so the steps below still run.
                Stop();
            }

            //1a. For use during peek part, shuffle deck but only if we aren't trying to jump it directly from Act 2 (in which case we need
            //    to put those constraints in order, hence we make it an opt-in with this bool)
            if (!maintainOrderOfCodeConstraint.value)
            {
                Cards.ShuffleHandInDeck(deck, 1, 0, 2);
            }
            
            //2. Reveal second last card and remove it from the deck.
            otherCodedCard.value = deck.value.Take(deck.value.Count - 2);

            // With equal constraints any five cards make the hand.
            if (constraint1 == constraint2)
            {
                deck.value.DealTo(hand, 5);
                hand.value.Shuffle();
                Stop();
                return;
            }

            //3. Add the last card to the test hand.
            hand.value.Add(deck.value.Take(deck.value.Count - 1));

            //4. Next get four others that will not satisfy the other constraint.
            CardConstraint otherConstraint = constraint1.IsSatisfiedByCard(hand.value[0, false]) ? constraint2 : constraint1;
            // Take removes the card, so the index steps back to read the card that has moved into
            // its place.
            for (int bufferedSelections = 0, handIndex = 0; handIndex < deck.value.Count && bufferedSelections < 4; handIndex++)
            {
                if (!otherConstraint.IsSatisfiedByCard(deck.value[handIndex, false]))
                {
                    hand.value.Add(deck.value.Take(handIndex));
                    bufferedSelections++;
                    handIndex--;
                }
            }
            
            //5. Shuffle the hand.
            hand.value.Shuffle();
            Stop();
        }
    }
}
