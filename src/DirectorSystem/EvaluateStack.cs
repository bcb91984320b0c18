/*
 * Tests whether the end of a card list holds suitable cards for one seat when the cards are dealt
 * in rounds, and stores the outcome in a bool variable. Start walks countToDeal rounds of
 * dealStride cards and sets targetCard to each card before reading targetConstraint. It then
 * compares the match count with either every checked card or requiredMatches target cards.
 * Validate rejects a constant countToDeal lower than requiredMatches.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Evaluate Stack")]
    class EvaluateStack : Direction
    {
        [SerializeField] private BoolVar result;
        [SerializeField] private bool andWithPrevious = false;

        [SerializeField] private CardsRef cards;
        [SerializeField] private IntRef countToDeal;
        [SerializeField] private IntRef dealStride;
        [SerializeField] private IntRef dealOffset;

        [SerializeField] private CardVar targetCard;

        [SerializeField] private BoolRef targetConstraint;

        // Not useful in this game since you ALWAYS deal to yourself.
        //      Intended for evaluating stacks that deal to all players, but you want to be sure that all players are dealt the required number of cards.
        [Tooltip("If true, all off targets cards must fail to meet the constraint.")]
        [SerializeField] private bool counterConstrainOffTarget = false;

        [Tooltip("How many of those that are checked should match the constraint. Zero same as all.")]
        [SerializeField] private IntRef requiredMatches;

        public override void Start()
        {
            Debug.Log($"[EvaluateStack: {name}] Start | Result={result.value} | AndWithPrevious={andWithPrevious} | countToDeal={countToDeal} | requiredMatches={requiredMatches}");

            int matchingCards = 0;

            // One card per seat per round. For example, countToDeal 5 and dealStride 4 checks the
            // last 20 cards.
            int numToCheck = countToDeal * dealStride;

            // When the list is too short, nothing is counted and matchingCards stays 0. Because
            // numToCheck is at least 1 here, the final condition is false whichever test is
            // chosen.
            if (numToCheck > cards.value.Count)
            {
                Debug.LogWarning($"[EvaluateStack: {name}] Insufficient cards. There are only {cards.value.Count} cards, but asked to evaluate {numToCheck}.");
            }
            else
            {
                for (int i = 0; i < numToCheck; i++)
                {
                    targetCard.value = cards.value[cards.value.Count - i - 1];

                    // With dealStride 4 and dealOffset 1, checked positions 1, 5, 9, 13 and 17
                    // count as the target's cards.
                    bool dealingToTarget = (i % dealStride) == dealOffset;

                    bool targetCardMatches = false;

                    // Target cards match when targetConstraint is true. Off-target cards always
                    // match unless counterConstrainOffTarget is set, in which case they match only
                    // when targetConstraint is false.
                    if (dealingToTarget)
                    {
                        if (targetConstraint)
                        {
                            targetCardMatches = true;
                        }
                    }
                    else if (!counterConstrainOffTarget)
                    {
                        targetCardMatches = true;
                    }
                    else if (!targetConstraint)
                    {
                        targetCardMatches = true;
                    }

                    if (targetCardMatches)
                    {
                        Debug.Log($"[EvaluateStack: {name}] Card matched: {targetCard.value} | dealingToTarget={dealingToTarget}");
                        matchingCards++;
                    }
                    else
                    {
                        Debug.Log($"[EvaluateStack: {name}] Card not matched: {targetCard.value}");
                    }
                }
            }

            bool hasAllMatches = matchingCards >= countToDeal * dealStride;

            // Treats every off-target card as matched, so the rest must come from target cards.
            // With countToDeal 5, dealStride 4 and requiredMatches 3, it needs 3 + 15 = 18
            // matches, which means at least 3 of the 5 target cards.
            bool hasRequiredMatches = matchingCards >= requiredMatches + countToDeal * (dealStride - 1);

            // A requiredMatches of zero or less falls back to requiring every checked card to
            // match.
            bool passesSubCondition = requiredMatches <= 0 ? hasAllMatches : hasRequiredMatches;

            if (andWithPrevious)
            {
                result.value = result.value && passesSubCondition;
            }
            else
            {
                result.value = passesSubCondition;
            }

            Debug.Log($"[EvaluateStack: {name}] End | Result={result.value} | Passes={passesSubCondition} | AllMatch={hasAllMatches} | MatchCount={matchingCards}");

            Stop();
        }

        public override bool Validate()
        {
            if (!base.Validate()) return false;

            // Only a constant countToDeal is checked. No more than countToDeal target cards are
            // ever checked, so a larger requiredMatches could never be met.
            if (countToDeal._mode == RefMode.Constant && requiredMatches > countToDeal)
            {
                Debug.LogError($"Cannot evaluate stack requiring {requiredMatches} matches as only evaluating {countToDeal} per target.", this);

                return false;
            }

            return true;
        }
    }
}
