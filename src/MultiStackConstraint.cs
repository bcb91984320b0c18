/*
 * Combines two stack constraints so that each stack position must satisfy both. GetConstraint
 * combines the two per-position constraints. TrySatisfaction first rejects combinations that are
 * impossible or whose distinct non-trivial constraints intersect. It then swaps cards so that each
 * constrained position holds a card that meets its constraint.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
class MultiStackConstraint : StackConstraints
{
    /// <summary>
    /// Covers the deeper of the two, because any position up to that depth may be constrained by
    /// either one.
    /// </summary>
    public override int StackDepth { get => Mathf.Max(a.StackDepth, b.StackDepth); }

    public StackConstraints a;
    public StackConstraints b;

    public override CardConstraint GetConstraint(int index, Cards context = null, bool fromTop = true, bool fullContext = false)
    {
        CardConstraint constraintA = a.GetConstraint(index, context, fromTop, fullContext);
        CardConstraint constraintB = b.GetConstraint(index, context, fromTop, fullContext);
        // A bitwise AND of both value fields and both suit fields keeps only the bits set in both
        // inputs.
        return new CardConstraint(constraintA.value & constraintB.value, constraintA.suit & constraintB.suit);
    }

    public override bool TrySatisfaction(Cards cards, bool fromTop = true)
    {
        //check for any that are impossible
        //check for any that might intersect
        List<CardConstraint> constraints = new List<CardConstraint>();
        // Each position's combined constraint is built without context and checked on its own.
        // Equal constraints are kept only once, and any intersection between two different ones
        // fails the whole attempt.
        for(int i = 0; i < StackDepth; i++)
        {
            CardConstraint constraint = GetConstraint(i);
            if (constraint.IsImpossible) return false;
            if (constraint.IsNonTrivial)
            {
                bool isDuplicate = false;
                foreach(CardConstraint toCheck in constraints)
                {
                    if (toCheck == constraint)
                    {
                        isDuplicate = true;
                        continue;
                    }
                    if(CardConstraint.AreConstraintsIntersecting(constraint, toCheck))
                    {
                        return false;
                    }
                }
                if(!isDuplicate) constraints.Add(constraint);
            }
        }
        HashSet<int> used = new HashSet<int>();
        for(int i = 0; i < StackDepth; i++)
        {
            CardConstraint constraint = GetConstraint(i);
            if (constraint.IsNonTrivial)
            {
                bool didFit = false;
                // Takes the first card that fits and swaps it into position i. A constrained
                // position that finds no fitting card makes the method return false.
                for(int j = 0; j < cards.Count; j++)
                {
                    if(!used.Contains(j) && constraint.IsSatisfiedByCard(cards[j, fromTop]))
                    {
                        didFit = true;
                        cards.SwapCardsAt(i, j, fromTop);
                        used.Add(i);
                        break;
                    }
                }
                if (!didFit) return false;
            }
        }
        return true;
    }

    [ExposedFunction("Create/Multi Stack Constraint")]
    static MultiStackConstraint CreateMultiStackConstraint(StackConstraintsRef a, StackConstraintsRef b)
    {
        return new MultiStackConstraint(a, b);
    }

    public MultiStackConstraint(StackConstraints a, StackConstraints b)
    {
        this.a = a;
        this.b = b;
    }
}
