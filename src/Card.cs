/*
 * Represents one playing card as an integer id packed from suit and value indices, plus its
 * mutable state: a bend, a daub mark, paint marking points, state flags and a painted-correctly
 * flag. Suit, value, name and sprite paths are derived from the id and the bend. The sprite is
 * cached until a bend method or Deserialise clears it. Static functions tagged ExposedFunction
 * wrap the same queries for callers that pass CardRef, SuitRef and similar wrappers. Serialise and
 * Deserialise round-trip the state through JsonUtility with the SaveData struct, and Deserialise
 * rebuilds the name from the loaded id.
 */
using System;
using UnityEngine;
[Serializable]
[GenerateVarType(typeof(Card))]
public class Card
{
    // We'll use this value for "no card"
    private const int DUD_ID = -1;

    public string name;

    private Daub _daubMark;

    /// <summary>
    /// Filled lazily by the sprite property and set back to null by each bend method, so the next
    /// read fetches the image for the new bend.
    /// </summary>
    private Sprite _sprite;

    public CardMarkingData.Points markedPoints;

    //  unity's removing serialization of properties <(=_=)/
    [Serializable]
    public struct SaveData
    {
        /// <summary>
        /// Mirrors the persisted state as public fields, which JsonUtility writes; name and
        /// isPaintedCorrectly are not part of it.
        /// </summary>
        public int ID;
        public Bend Bend;
        public Daub DaubMark;
        public CardState CardState;
        public CardMarkingData.Points PaintMarking;
    }

    // We only want to be able to use the create dud function
    private Card()
    {
    }

    /// <summary>
    /// Uses the private constructor and sets the name directly instead of calling SyncName, so the
    /// name is not decoded from id -1.
    /// </summary>
    public static Card CreateDud()
    {
        return new Card
        {
            id = DUD_ID,
            name = "Dud Card"
        };
    }

    public Card(int id)
    {
        this.id = id;
        SyncName();
    }

    public Card(CardValue cardValue, Suit suit)
    {
        // Packs suit index times c_cardsPerSuit plus value index; with 13 cards per suit, suit
        // index 2 and value index 5 give 31, which suitIndex and valueIndex decode as 31 / 13 = 2
        // and 31 % 13 = 5.
        id = Cards.SuitToSuitIndex(suit) * Cards.c_cardsPerSuit + Cards.CardValueToCardValueIndex(cardValue);
        SyncName();
    }

    /// <summary>
    /// These invert the packing done in the constructor above.
    /// </summary>
    public int suitIndex => id / Cards.c_cardsPerSuit;
    public int valueIndex => id % Cards.c_cardsPerSuit;
    public Suit suit => Cards.SuitIndexToSuit(suitIndex);
    public CardValue value => Cards.CardValueIndexToCardValue(valueIndex);

    public int id { get; private set; }

    public Bend bend { get; private set; }

    public bool isBentForwards => bend == Bend.BentForwards;
    public bool isBentBackwards => bend == Bend.BentBackwards;

    /// <summary>
    /// Marked is a bend state separate from forwards and backwards: it alone changes spritePath and
    /// the atlas tables, while IsBent and the bend checks below ignore it.
    /// </summary>
    public bool isMarked => bend == Bend.Marked;
    public bool isPaintMarked => this.markedPoints != CardMarkingData.Points.None;

    public Daub DaubMark
    {
        get { return _daubMark; }
        private set { _daubMark = value; }
    }

    public bool isBlackDaubed => DaubMark == Daub.BlackBottomLeft || DaubMark == Daub.BlackBottomRight ||
        DaubMark == Daub.BlackTopLeft || DaubMark == Daub.BlackTopRight;
    public bool isRedDaubed => DaubMark == Daub.RedBottomLeft || DaubMark == Daub.RedBottomRight ||
        DaubMark == Daub.RedTopLeft || DaubMark == Daub.RedTopRight;

    /// <summary>
    /// Based on the raw value index, whereas isDaubedCorrectly goes through DaubForValue and the
    /// value enum.
    /// </summary>
    public bool wantsBlackDaub => valueIndex >= 1 && valueIndex <= 4;
    public bool wantsRedDaub => valueIndex == 0 || valueIndex >= 10;

    /// <summary>
    /// A value not among the eight in DaubForValue expects Daub.None, so an undaubed card of such a
    /// value counts as correctly daubed.
    /// </summary>
    public bool isDaubedCorrectly => DaubMark == DaubForValue(value);

    private static Daub DaubForValue(CardValue cardValue)
    {
        switch (cardValue)
        {
            case CardValue.Two: return Daub.BlackTopLeft;
            case CardValue.Three: return Daub.BlackBottomLeft;
            case CardValue.Four: return Daub.BlackBottomRight;
            case CardValue.Five: return Daub.BlackTopRight;

            case CardValue.Jack: return Daub.RedTopLeft;
            case CardValue.Queen: return Daub.RedBottomLeft;
            case CardValue.King: return Daub.RedBottomRight;
            case CardValue.Ace: return Daub.RedTopRight;

            default: return Daub.None;
        }
    }

    /// <summary>
    /// Flags: SetState replaces the whole set, AddState ORs new flags in, and IsTracked tests the
    /// Tracked bit alone.
    /// </summary>
    public CardState cardState { get; private set; }

    /// <summary>
    /// Stored rather than computed; it holds the last result of SetPaintedCorrectly or
    /// SetIsPaintedCorrectly and starts false, so isPaintedIncorrectly is true until one of them
    /// runs.
    /// </summary>
    public bool isPaintedCorrectly { get; private set; }

    public bool isPaintedIncorrectly => !isPaintedCorrectly;

    /// <summary>
    /// The assignment inside the conditional stores the looked-up sprite, so later reads skip
    /// CardSprites.
    /// </summary>
    public Sprite sprite =>
        _sprite != null
            ? _sprite
            : _sprite = CardSprites.GetSpriteForCard(this);

    public string spritePath
    {
        get
        {
           // Built from the first letter of the suit name, then the value part, then an optional
           // suffix; Hearts with value index 4 gives "Card_H_05", or "Card_H_05_Bent" after
           // Mark().
           string spritePath = $"Card_{suit.ToString()[0]}_";

            // Index 0 and indices above 9 use the first letter of the value name; the others use
            // index + 1 padded to two digits, so index 8 gives "09".
            var card = valueIndex == 0 || valueIndex > 9
                ? $"{value.ToString()[0]}"
                : $"{valueIndex + 1:D2}";

            // Only the Marked bend changes the path; bending forwards or backwards keeps the plain
            // image name.
            var bent = isMarked ? "_Bent" : "";

            return spritePath + card + bent;
        }
    }

    public string materialPath => spritePath + "_Material";

    public bool HasValidID => id >= 0 && id < Cards.c_cardsInDeck;

    public bool IsDud => id == DUD_ID;

    public void BendForwards()
    {
        bend = Bend.BentForwards;
        _sprite = null;
    }

    public void BendBackwards()
    {
        bend = Bend.BentBackwards;
        _sprite = null;
    }

    public void Unbend()
    {
        bend = Bend.NotBent;
        _sprite = null;
    }

    public void Mark()
    {
        bend = Bend.Marked;
        _sprite = null;
    }

    /// <summary>
    /// Daub changes leave the cached sprite in place.
    /// </summary>
    public void Undaub()
    {
        DaubMark = Daub.None;
    }

    public void MarkDaubCard(Daub mark)
    {
        DaubMark = mark;
    }

    public void SetState(CardState state)
    {
        cardState = state;
    }

    public void AddState(CardState state)
    {
        cardState |= state;
    }

    public void SetPaintedCorrectly(bool value)
    {
        isPaintedCorrectly = value;
    }

    public void SetIsPaintedCorrectly(CardMarkingData.Points desiredMark)
    {
        // Requires an exact match of the marking points.
        isPaintedCorrectly = markedPoints == desiredMark;
    }

    #region Exposed Functions

    [ExposedFunction("Cards/Is Tracked")]
    private static bool IsTracked(CardRef card)
    {
        // Reads the wrapped Card through the Ref's value and tests only the Tracked bit, so other
        // flags set alongside it do not matter.
        return (card.value.cardState & CardState.Tracked) != 0;
    }

    [ExposedFunction("Cards/Card Suits And Values Match")]
    public static bool CardSuitsAndValuesMatch(CardRef a, CardRef b)
    {
        // Bitwise AND lets a suit or value holding several flags match when any one bit is shared;
        // CardIsValue and CardIsSuit below need exact equality instead.
        return ((int)a.value.suit & (int)b.value.suit) > 0 &&
            ((int)a.value.value & (int)b.value.value) > 0;
    }

    [ExposedFunction("Cards/Get Card Suit", "Cards/Suits/Get Card Suit")]
    public static Suit GetCardSuit(CardRef card)
    {
        return card.value.suit;
    }

    [ExposedFunction("Cards/Get Card Value", "Cards/Values/Get Card Value")]
    public static CardValue GetCardValue(CardRef card)
    {
        return card.value.value;
    }

    [ExposedFunction("Cards/Card Value Matches", "Cards/Values/Card Value Matches")]
    public static bool CardValueMatches(CardValueRef a, CardValueRef b)
    {
        return ((int)a.value & (int)b.value) > 0;
    }

    [ExposedFunction("Cards/Suit Matches", "Cards/Suits/Suit Matches")]
    public static bool SuitMatches(SuitRef a, SuitRef b)
    {
        return ((int)a.value & (int)b.value) > 0;
    }

    [ExposedFunction("Cards/Card Is Value", "Cards/Values/Card Is Value")]
    public static bool CardIsValue(CardRef card, CardValueRef value)
    {
        return card.value.value == value.value;
    }

    [ExposedFunction("Cards/Card Is Suit", "Cards/Suits/Card Is Suit")]
    public static bool CardIsSuit(CardRef card, SuitRef suit)
    {
        return card.value.suit == suit.value;
    }

    [ExposedFunction("Cards/Choose Random Suit")]
    public static Suit CardIsSuit()
    {
        // Random.Range with int arguments excludes the upper bound, so it yields 0 to 3, giving
        // each of the four suits an equal chance.
        switch (UnityEngine.Random.Range(0, 4))
        {
            case 2:
                return Suit.Diamonds;

            case 1:
                return Suit.Spades;

            case 0:
                return Suit.Hearts;

            default:
                return Suit.Clubs;
        }
    }

    [ExposedFunction("Cards/Low Card Value", "Cards/Values/Low Card Value")]
    public static bool CardIsLowValue(CardRef card, CardValueRef maxValue)
    {
        // Compares the raw enum numbers, so the result follows the numeric order of CardValue,
        // with maxValue itself included.
        return ((int)card.value.value) >= 2 &&
            ((int)card.value.value) <= (int)maxValue.value;
    }

    [ExposedFunction("Cards/Is Face Card", "Cards/Values/Is Face Card")]
    private static bool IsFaceCard(CardRef card)
    {
        // CardValue.Face acts as a mask; any shared bit counts as a face card.
        return (card.value.value & CardValue.Face) != 0;
    }

    [ExposedFunction("Cards/Is Ace", "Cards/Values/Is Ace")]
    private static bool IsAce(CardRef card)
    {
        return card.value.value == CardValue.Ace;
    }

    [ExposedFunction("Cards/Is Bent", "Cards/Bending/Is Bent")]
    private static bool IsBent(CardRef card)
    {
        return card.value.isBentBackwards || card.value.isBentForwards;
    }

    [ExposedFunction("Cards/Is Not Bent", "Cards/Bending/Is Not Bent")]
    private static bool IsNotBent(CardRef card)
    {
        return !IsBent(card);
    }

    [ExposedFunction("Cards/Is Bent Forwards", "Cards/Bending/Is Bent Forwards")]
    private static bool IsBentForwards(CardRef card)
    {
        return card.value.isBentForwards;
    }

    [ExposedFunction("Cards/Is Bent Backwards", "Cards/Bending/Is Bent Backwards")]
    private static bool IsBentBackwards(CardRef card)
    {
        return card.value.isBentBackwards;
    }

    [ExposedFunction("Cards/Is Bent Correctly", "Cards/Bending/Is Bent Correctly")]
    private static bool IsBentCorrectly(CardRef card, BentCardsDataRef desiredBending)
    {
        // Only forwards or backwards bends qualify; a Marked or unbent card is false here and also
        // false in IsBentIncorrectly, so the two are not opposites.
        if (!(card.value.isBentBackwards || card.value.isBentForwards))
        {
            return false;
        }

        // A null bending table yields false instead of throwing.
        return desiredBending.value?.IsCardBentCorrectly(card.value) ?? false;
    }

    [ExposedFunction("Cards/Is Bent Incorrectly", "Cards/Bending/Is Bent Incorrectly")]
    private static bool IsBentIncorrectly(CardRef card, BentCardsDataRef desiredBending)
    {
        if (!(card.value.isBentBackwards || card.value.isBentForwards))
        {
            return false;
        }

        return desiredBending.value?.IsCardBentIncorrectly(card.value) ?? false;
    }

    [ExposedFunction("Cards/Is Painted Correctly", "Cards/Painting/Is Painted Correctly")]
    private static bool IsPaintedCorrectly(CardRef card, PointsRef desiredMarking)
    {
        // Overwrites the card's stored isPaintedCorrectly with this comparison, so the flag
        // afterwards reflects the last marking checked.
        card.value.SetIsPaintedCorrectly(desiredMarking);
        return card.value.isPaintedCorrectly;
    }

    [ExposedFunction("Cards/Is Painted Incorrectly", "Cards/Painting/Is Painted Incorrectly")]
    private static bool IsPaintedIncorrectly(CardRef card, PointsRef desiredMarking)
    {
        // Also updates the stored flag, through IsPaintedCorrectly.
        return !IsPaintedCorrectly(card, desiredMarking);
    }

    [ExposedFunction("Cards/Is Daub Mark Correctly", "Cards/Daub/Is Daub Mark Correctly")]
    private static bool IsDaubMarkCorrectly(CardRef card, DaubRef daubMarking)
    {
        return card.value.DaubMark == daubMarking;
    }

    [ExposedFunction("Cards/Is Daubed", "Cards/Daub/Is Daubed")]
    private static bool IsDaubed(CardRef card)
    {
        return card.value.DaubMark != Daub.None;
    }

    [ExposedFunction("Cards/Is Undaubed", "Cards/Daub/Is Undaubed")]
    private static bool IsUndaubed(CardRef card)
    {
        return card.value.DaubMark == Daub.None;
    }

    #endregion

    public override string ToString()
    {
        var card = IsDud ? "Dud" : $"{value} of {suit}";

        // The default branch covers NotBent and any other bend value, which add no suffix.
        switch (bend)
        {
            default:
                return card;

            case Bend.Marked:
                return $"{card} (Bent)";

            case Bend.BentForwards:
                return $"{card} (Bent Forwards)";

            case Bend.BentBackwards:
                return $"{card} (Bent Backwards)";
        }
    }

    private void SyncName()
    {
        name = $"{value} of {suit}";
    }

    /// <summary>
    /// Saves only id, bend, daub, state flags and paint marking; the name is rebuilt on load and
    /// isPaintedCorrectly is not kept.
    /// </summary>
    public string Serialise()
    {
        return JsonUtility.ToJson(new SaveData
        {
            ID = id,
            Bend = bend,
            DaubMark = this._daubMark,
            CardState = this.cardState,
            PaintMarking = this.markedPoints
        });
    }

    public void Deserialise(string json)
    {
        // Null or empty input resets to id 0 with no bend, daub, flags or marking, which is a
        // regular card rather than a dud.
        if (!string.IsNullOrEmpty(json))
        {
            var data = JsonUtility.FromJson<SaveData>(json);

            id = data.ID;
            bend = data.Bend;
            this._daubMark = data.DaubMark;
            this.cardState = data.CardState;
            // The cached sprite is cleared below, so it is looked up again for the loaded data.
            this.markedPoints = data.PaintMarking;
        }
        else
        {
            id = 0;
            bend = Bend.NotBent;
            this._daubMark = Daub.None;
            this.cardState = CardState.None;
            this.markedPoints = CardMarkingData.Points.None;
        }
        _sprite = null;
        // Runs after either branch, so the name matches the loaded or reset id.
        SyncName();
    }
}
