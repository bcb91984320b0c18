/*
 * Constrains a dealt stack so that one player's hand holds at least countOfKind cards that match
 * kind. Cards are dealt in turn to each player, so that player's cards sit at offsetInDeal,
 * offsetInDeal + playerCount and so on, up to handSize cards. GetConstraint works out which
 * positions must match, using any known cards in the context. TrySatisfaction moves matching cards
 * into that player's first slots.
 */
using UnityEngine;
using System;

[Serializable]
public class PartialHandOfKindConstraint : StackConstraints
{
    public int playerCount;
    public int offsetInDeal;
    public int countOfKind;
    public int handSize;
    public CardConstraint kind;


    public override CardConstraint GetConstraint(int index, Cards context = null, bool fromTop = true, bool fullContext = false)
    {
        if (index >= StackDepth) return CardConstraint.none;
        // Positions dealt to other players are never constrained.
        if (index % playerCount != offsetInDeal) return CardConstraint.none;
        bool inKindRange = index < countOfKind * playerCount;
        if (context == null)
        {
            // With no context, the player's first countOfKind cards must match. For example, 4
            // players with offset 1 and countOfKind 2 constrain indices 1 and 5.
            if (!inKindRange) return CardConstraint.none;
            return kind;
        }

        // handIndex is this card's place in the player's hand. The loop counts known matches among
        // the player's earlier cards, and missingCards is how many of those earlier cards remain
        // from card i onward.
        int handIndex = index / playerCount;
        int countOfKindFound = 0;
        int leftToFind = 0;
        for (int i = 0; i < handIndex; i++)
        {
            int playerIndex = i * playerCount + offsetInDeal;
            int missingCards = handIndex - i;
            leftToFind = countOfKind - countOfKindFound;
            bool outOfRange = missingCards >= leftToFind;
            if (playerIndex >= context.Count)
            {
                if(outOfRange) return CardConstraint.none;
                return kind;
            }
            bool isTracked = (context[playerIndex, fromTop].cardState & CardState.Tracked) != 0;
            bool isInStack = (context[playerIndex, fromTop].cardState & CardState.Stacked) != 0;
            // An earlier card that is not tracked, not stacked and has no full context could still
            // supply a match. When enough slots remain for the matches still needed, this card is
            // therefore left free.
            if (!(fullContext || isTracked || isInStack) && outOfRange)
            {
                return CardConstraint.none;
            }
            if ((fullContext || isTracked) && kind.IsSatisfiedByCard(context[playerIndex, fromTop]))
            {
                countOfKindFound++;
            }
            if (countOfKindFound >= countOfKind)
            {
                return CardConstraint.none;
            }
        }
        
        leftToFind = countOfKind - countOfKindFound;
        if (index >= context.Count) return kind;
        bool isTracked2 = (context[index, fromTop].cardState & CardState.Tracked) != 0;
        bool isInStack2 = (context[index, fromTop].cardState & CardState.Stacked) != 0;
        if (!(fullContext || isTracked2 || isInStack2)) return kind;
        if ((fullContext || isTracked2) && kind.IsSatisfiedByCard(context[index, fromTop])) return kind;

        // A known card that does not match is still constrained to kind when the player's
        // remaining slots only just cover the matches still needed. For example, handSize 5 with 2
        // left to find forces hand positions 3 and 4.
        if (handIndex >= handSize - leftToFind) return kind;
        return CardConstraint.none;
    }

    public override int StackDepth => playerCount * handSize;

    [ExposedFunction("Create/Partial Hand Of Kind Constraint")]
    static PartialHandOfKindConstraint CreatePartialHandOfKindConstraint(IntRef playerCount, IntRef offsetInDeal, IntRef countOfKind, IntRef handSize, CardConstraintRef kind)
    {
        return new PartialHandOfKindConstraint(playerCount, offsetInDeal, countOfKind, handSize, kind);
    }

    [ExposedFunction("Create/Card In Hand Constraint")]
    static PartialHandOfKindConstraint CreateCardInHandConstraint(IntRef playerCount, IntRef offsetInDeal, IntRef handSize, CardConstraintRef kind)
    {
        return new PartialHandOfKindConstraint(playerCount, offsetInDeal, 1, handSize, kind);
    }

    public PartialHandOfKindConstraint(int playerCount, int offsetInDeal, int countOfKind, int handSize, CardConstraint kind)
    {
        this.playerCount = playerCount;
        this.offsetInDeal = offsetInDeal;
        this.countOfKind = countOfKind;
        this.handSize = handSize;
        this.kind = kind;
    }

    public override bool TrySatisfaction(Cards cards, bool fromTop = true)
    {
        int nextSpace = offsetInDeal;
        int fulfilled = 0;
        for(int i = 0; i < cards.Count && nextSpace < StackDepth; i++)
        {
            // Skips this player's slots that earlier moves have already filled, since nextSpace
            // has passed them.
            if(i % playerCount == offsetInDeal && nextSpace > i) continue;
            if (kind.IsSatisfiedByCard(cards[i, fromTop]))
            {
                cards.SwapCardsAt(i, nextSpace, fromTop);
                fulfilled++;
                nextSpace += playerCount;
                // Each match is swapped into the player's next slot. For example, with 3 players
                // and offset 0, matches go to 0 and then 3. The method fails if the cards or the
                // slots run out first.
                if(fulfilled >= countOfKind) return true;
            }
        }
        return false;
    }
}
