/*
 * Serializable settings that say which cards to paint. Each entry chooses value, suit, both or
 * none through ToPaint, and carries the card values, the suits and a marking reference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
[GenerateVarType(typeof(PaintedCardsData), null, false)]
public class PaintedCardsData
{
    [Serializable]
    public enum ToPaint { None = 0, Value = 1, Suit = 2, Both = 3 };
    [Serializable]
    public class ToPaintInformation
    {
        public ToPaint toPaint;
        public List<CardValue> values;
        public List<Suit> suits;
        public CardMarkingDataRef marking;
    }

    public List<ToPaintInformation> markData = new List<ToPaintInformation>();
}
