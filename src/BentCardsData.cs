/*
 * Decides whether a card's bend matches a list of rules, each naming a set of values, a set of
 * suits and the bend that matching cards should have. IsCardBentCorrectly scans the rules in list
 * order, and the first rule that matches both the card's value and its suit decides the result.
 * IsCardBentIncorrectly returns the opposite answer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#region Data class.

#nullable enable
[GenerateVarType]
[Serializable]
public class BentCardsData
{
    public List<ToBendInformation> bendData = new();

    [Flags]
    [Serializable]
    public enum ToBend
    {
        None = 0,
        Value = 1 << 0,
        Suit = 1 << 1,
        Both = Value | Suit
    }

    [Serializable]
    public class ToBendInformation
    {
        public ToBend toBend;

        public CardValue values;
        public Suit suits;

        public Bend bend;
    }

    public bool IsCardBentCorrectly(Card? card)
    {
        if (card is not null)
        {
            foreach (var information in bendData)
            {
                // values and suits are bit masks, so a rule matches a card whose value shares any
                // bit with them. Both checks must pass, so a rule matches only when toBend
                // includes both Value and Suit.
                var valueToBend = information.toBend.HasFlag(ToBend.Value) &&
                                  (information.values & card.value) != 0;

                var suitToBend = information.toBend.HasFlag(ToBend.Suit) &&
                                 (information.suits & card.suit) != 0;

                if (valueToBend && suitToBend)
                {
                    // The first matching rule ends the scan, so later rules that cover the same
                    // card are never consulted.
                    if (card.bend == information.bend)
                    {
                        Debug.Log(
                            $"Card {card} is bent correctly.\ninformation.values={information.values}\ninformation.suits={information.suits}\ninformation.toBend={information.toBend}");
                        return true;
                    }
                    else
                    {
                        Debug.Log(
                            $"Card {card} is bent incorrectly (should be {information.bend}).\ninformation.values={information.values}\ninformation.suits={information.suits}\ninformation.toBend={information.toBend}");
                        return false;
                    }
                }
            }
        }

        // Reached for a null card or when no rule matches, so an unmatched card always counts as
        // bent incorrectly.
        Debug.Log($"Card {card} is bent incorrectly.");
        return false;
    }

    public bool IsCardBentIncorrectly(Card? card) => !IsCardBentCorrectly(card);
}

#nullable restore
#endregion
