/*
 * Holds an ordered pile of Card objects, with list index 0 at the bottom and the last index on
 * top. It keeps per-suit and per-value tallies in step with every add, insert, take, remove and
 * indexed write, and never counts dud cards. Dealing, collecting and the rearrangement methods
 * move cards only through those members; each rearrangement fills a temporary Cards in the new
 * order, clears this one, then collects the temporary pile back. A block of static exposed
 * functions answers questions about a CardsRef's suits, values, marking, painting, bending,
 * daubing and tracking. A static HashSet is shared by both duplicate checks, and the pile
 * round-trips through JSON strings.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Yarn.Unity;

using UnityEngine;

[GenerateVarType(typeof(Cards))]
[Serializable]
public class Cards : ICollection<Card>
{
	/// <summary>
	/// The tally arrays are sized from these, so every counted card's suitIndex must lie in 0..3
	/// and its valueIndex in 0..12.
	/// </summary>
	public const int c_cardsInDeck = 52;
	public const int c_cardsPerSuit = 13;
	public const int c_numberOfSuits = 4;

	public int cardIndex;

	[SerializeField]
	private List<Card> cards = new List<Card>();
	/// <summary>
	/// Running tallies indexed by suitIndex and valueIndex. Add, Insert, Take, Remove, the indexer
	/// setter and Clear keep them current; editing the cards list directly would leave them stale.
	/// </summary>
	public readonly int[] suitCounts = new int[c_numberOfSuits];
	public readonly int[] valueCounts = new int[c_cardsPerSuit];

	/// <summary>
	/// With fromTop the position counts down from the end of the list, which is the top: for 52
	/// cards, [0, true] is list index 51 and [2, true] is 49.
	/// </summary>
	public Card this[int i, bool fromTop = false]
	{
		get => cards[fromTop ? Count - i - 1 : i];
		set
		{
			// The outgoing card leaves the tallies before the new one enters, so an overwrite
			// stays balanced; SwapCardsAt relies on this.
			var removed = cards[fromTop ? Count - i - 1 : i];
			if (!removed.IsDud)
			{
				suitCounts[removed.suitIndex]--;
				valueCounts[removed.valueIndex]--;
			}

			cards[fromTop ? Count - i - 1 : i] = value;
			if (!value.IsDud)
			{
				suitCounts[value.suitIndex]++;
				valueCounts[value.valueIndex]++;
			}
		}
	}

	/// <summary>
	/// This counter and the ones below walk the whole list on every read; nothing is cached.
	/// </summary>
	public int markedCount
	{
		get
		{
			int count = 0;
			foreach (var card in cards)
				if (card.isMarked)
					count++;
			return count;
		}
	}

	public int bentForwardCount
	{
		get
		{
			int count = 0;
			foreach (var card in cards)
				if (card.bend == Bend.BentForwards)
					count++;
			return count;
		}
	}

	public int bentBackwardCount
	{
		get
		{
			int count = 0;
			foreach (var card in cards)
				if (card.bend == Bend.BentBackwards)
					count++;
			return count;
		}
	}

	public int paintedCount
	{
		get
		{
			int count = 0;
			foreach (var card in cards)
				if (card.isPaintMarked)
					count++;
			return count;
		}
	}

	/// <summary>
	/// Counts copies beyond the first for each id, so ids 3, 3, 3, 7 give 2. It clears and refills
	/// the static duplicateChecker that CardsHasDuplicates also uses.
	/// </summary>
	public int duplicateCount
	{
		get
		{
			duplicateChecker.Clear();
			int count = 0;
			foreach (var card in cards)
				if (duplicateChecker.Contains(card.id))
					count++;
				else
					duplicateChecker.Add(card.id);
			return count;
		}
	}

	/// <summary>
	/// Shared scratch set for both duplicate checks; each check clears it first, so nothing from an
	/// earlier call carries over.
	/// </summary>
	public static HashSet<int> duplicateChecker = new HashSet<int>();

	/// <summary>
	/// Reordering leaves the tallies as they are; every card's state is then reset to None, so
	/// tracking does not survive a shuffle.
	/// </summary>
	public void Shuffle()
	{
		Util.FSShuffle(cards);
		for (int i = 0; i < cards.Count; i++)
			cards[i].SetState(CardState.None);
	}

	/// <summary>
	/// Moves cards one at a time off the top of this pile onto the top of other, so their order
	/// flips: with C above B above A, other ends with A on top.
	/// </summary>
	public void DealTo(Cards other, int count)
	{
		for (int i = 0; i < count; i++)
		{
			var card = cards[Count - 1];
			Remove(card);
			other.Add(card);
		}
	}

	/// <summary>
	/// Deals round-robin from the top, one card to each seat per pass in seat order. With two seats
	/// and count 3, seat 0 receives the 1st, 3rd and 5th cards off the top. A shortfall is only
	/// logged and dealing goes on.
	/// </summary>
	public void DealTo(TableData table, int count)
	{
		if (count * table.seats.Length > Count)
			Debug.LogError("Cards collection doesn't have enough cards to complete deal.");
		for (int i = 0; i < count; i++)
			foreach (var seat in table.seats)
			{
				var card = cards[Count - 1];
				Remove(card);
				seat.hand.value.Add(card);
			}
	}

	public void CollectFrom(params Cards[] cardCollections)
	{
		CollectFromMany(cardCollections);
	}

	/// <summary>
	/// Appends each other pile's cards in order, then empties that pile. This pile itself is
	/// skipped rather than doubled and is noted in the warning. The warnings fire when no other
	/// pile was given or when every given pile was empty.
	/// </summary>
	public void CollectFromMany(IEnumerable<Cards> cardCollections)
	{
		bool collected = false, cardsCollected = false, collectingFromSelf = false;
		foreach (var heap in cardCollections)
		{
			if (heap == this)
				collectingFromSelf = true;
			else
			{
				collected = true;
				foreach (var card in heap)
				{
					cardsCollected = true;
					Add(card);
				}

				heap.Clear();
			}
		}

		if (!collected)
			Debug.LogWarning("Card collection performed but nothing to collect from!" + (collectingFromSelf ? "(Tried collecting from self)" : ""));
		if (!cardsCollected)
			Debug.LogWarning("Card collection performed but no cards were collected!");
	}

	IEnumerator<Card> IEnumerable<Card>.GetEnumerator()
	{
		return cards.GetEnumerator();
	}

	public IEnumerator<Card> GetEnumerator()
	{
		return cards.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return cards.GetEnumerator();
	}

	/// <summary>
	/// Removes by position instead of by equality and takes the card out of the tallies; every
	/// rearrangement below goes through it.
	/// </summary>
	public Card Take(int position)
	{
		var item = this[position];
		cards.RemoveAt(position);
		if (!item.IsDud)
		{
			suitCounts[item.suitIndex]--;
			valueCounts[item.valueIndex]--;
		}

		return item;
	}

	public void Add(Card item)
	{
		cards.Add(item);

		if (item.IsDud)
			return;
		suitCounts[item.suitIndex]++;
		valueCounts[item.valueIndex]++;
	}

	public bool Remove(Card item)
	{
		if (!item.IsDud)
		{
			suitCounts[item.suitIndex]--;
			valueCounts[item.valueIndex]--;
		}

		return cards.Remove(item);
	}

	/// <summary>
	/// Position 0 puts the card on the bottom and position Count puts it on top.
	/// </summary>
	public void Insert(int position, Card item)
	{
		if (!item.IsDud)
		{
			suitCounts[item.suitIndex]++;
			valueCounts[item.valueIndex]++;
		}

		cards.Insert(position, item);
	}

	/// <summary>
	/// Pulls each listed card out in list order, matched with ==, and appends them on top in that
	/// order; listed cards not found here are ignored. For 0..5 with cards 1 and 4 listed, the
	/// result is 0, 2, 3, 5, 1, 4.
	/// </summary>
	public void MoveSelectedCardsToBack(List<Card> cardCollection)
	{
		var targetedCardStorage = new Cards();

		for (int i = 0; i < cardCollection.Count; i++)
			for (int j = 0; j < cards.Count; j++)
				if (cardCollection[i] == cards[j])
				{
					targetedCardStorage.Add(Take(j));
					break;
				}

		CollectFrom(targetedCardStorage);
	}

	/// <summary>
	/// Keeps the bottom startPosition cards, moves the top endPosition - startPosition cards
	/// directly above them, and leaves the rest on top. Ten cards 0..9 with start 2 and end 5 fill
	/// storage with 0, 1, then 7, 8, 9, then 2..6.
	/// </summary>
	public void ShuffleBackDeck(int startPosition, int endPosition)
	{
		var storage = new Cards();

		var shuffledLength = endPosition - startPosition;
		for (int i = 0; i < startPosition; i++)
			storage.Add(Take(0));


		int curLength = cards.Count;
		int targetEnd = curLength - shuffledLength;

		// Taking at the fixed index targetEnd walks up the top block, because each Take shifts the
		// next card down into that slot.
		for (int i = curLength - shuffledLength; i <= curLength - 1; i++)
			storage.Add(Take(targetEnd));

		curLength = cards.Count;
		for (int i = 0; i < curLength; i++)
			storage.Add(Take(0));

		Clear();
		CollectFrom(storage);
	}

	/// <summary>
	/// A plain cut: the cards from cutPosition upward go to the bottom and the rest sit above them.
	/// Ten cards cut at 4 become 4..9 then 0..3.
	/// </summary>
	public void CutBackDeck(int cutPosition)
	{
		var storage = new Cards();

		var topLength = Count - cutPosition;
		for (int i = 0; i < topLength; i++)
			storage.Add(Take(cutPosition));

		var curLength = Count;
		for (int i = 0; i < curLength; i++)
			storage.Add(Take(0));

		Clear();
		CollectFrom(storage);
	}

	/// <summary>
	/// Same as ShuffleBackDeck except the single extra Take(0) keeps one more bottom card below the
	/// moved block. Ten cards with start 2 and end 5 become 0, 1, 2, 7, 8, 9, 3, 4, 5, 6.
	/// </summary>
	public void ShuffleHaymowBackDeck(int startPosition, int endPosition)
	{
		var storage = new Cards();

		var shuffledLength = endPosition - startPosition;
		for (int i = 0; i < startPosition; i++)
			storage.Add(Take(0));

		storage.Add(Take(0));

		int curLength = cards.Count;
		int targetEnd = curLength - shuffledLength;

		for (int i = curLength - shuffledLength; i <= curLength - 1; i++)
			storage.Add(Take(targetEnd));

		curLength = cards.Count;
		for (int i = 0; i < curLength; i++)
			storage.Add(Take(0));

		Clear();
		CollectFrom(storage);
	}

	/// <summary>
	/// Reorders exactly as CutBackDeck does: ten cards with cut 4 end as 4..9 then 0..3.
	/// </summary>
	public void FinalBackDeckArragenement(int cutPosition)
	{
		var storage = new Cards();

		int length = cards.Count;
		for (int i = cutPosition; i < length; i++)
			storage.Add(Take(cutPosition));

		length = cards.Count;
		for (int i = 0; i < length; i++)
			storage.Add(Take(0));

		Clear();
		CollectFrom(storage);
	}

	/// <summary>
	/// Moves the block from startPosition to endPosition - 1 to the bottom, puts the cards that
	/// were below it next, and leaves the rest on top. Ten cards with start 2 and end 5 become 2,
	/// 3, 4, 0, 1, 5..9.
	/// </summary>
	public void ShuffleFrontDeck(int startPosition, int endPosition)
	{
		var storage = new Cards();

		// Each Take at startPosition pulls the next block card into that slot, so the block keeps
		// its order.
		for (int i = startPosition; i < endPosition; i++)
			storage.Add(Take(startPosition));

		for (int i = 0; i < startPosition; i++)
			storage.Add(Take(0));

		int length = cards.Count;
		for (int i = 0; i < length; i++)
			storage.Add(Take(0));

		Clear();
		CollectFrom(storage);
	}

	/// <summary>
	/// Every card passes through storage in its present order, so the sequence comes back unchanged
	/// with the tallies rebuilt by Add.
	/// </summary>
	public void FinalFrontDeckArrangement(int cutPosition)
	{
		var storage = new Cards();

		for (int i = cards.Count, j = 0; j < i; j++)
			storage.Add(Take(0));

		Clear();
		CollectFrom(storage);
	}

	/// <summary>
	/// Lifts the card at index and sets it just above the bottom shuffledCount - 1 cards. Ten cards
	/// with index 9 and shuffledCount 4 become 0, 1, 2, 9, 3..8.
	/// </summary>
	public void ShuffleRiffle(int shuffledCount, int index)
	{
		var storage = new Cards();

		// Taken before any bottom card moves, so index refers to the original order.
		var topCard = Take(index);
		for (int i = 0; i < shuffledCount - 1; i++)
			storage.Add(Take(0));

		storage.Add(topCard);

		int length = cards.Count;
		for (int i = 0; i < length; i++)
			storage.Add(Take(0));

		Clear();
		CollectFrom(storage);
	}

	/// <summary>
	/// Rebuilds the pile as: injogged cards, then the bottom startPosition cards, then the top
	/// cardCount cards, then the remainder. Ten cards with start 5, count 2 and no injogs: start
	/// drops to 3, giving 0, 1, 2, 8, 9, 3..7.
	/// </summary>
	public void ShufflePack(int startPosition, int cardCount, List<int> injogPos = null)
	{
		var storage = new Cards();

		// A nonzero start is reduced by the packet size before use; zero is left as is.
		if (startPosition != 0)
			startPosition -= cardCount;

		// Subtracting i offsets the earlier removals, so ascending positions refer to the original
		// order: positions 1 and 4 take index 1 and then index 3, which are original cards 1 and
		// 4. These end up at the very bottom.
		if (injogPos != null)
			for (int i = 0; i < injogPos.Count; i++)
				storage.Add(Take(injogPos[i] - i));

		for (int i = 0; i < startPosition; i++)
			storage.Add(Take(0));

		int length = cards.Count;
		int end = length - cardCount;
		for (int i = end; i < length; i++)
			storage.Add(Take(end));

		length = cards.Count;
		for (int i = 0; i < length; i++)
			storage.Add(Take(0));

		Clear();
		CollectFrom(storage);
	}

	/// <summary>
	/// Recreates the list if it is null, then zeroes both tallies so they match the emptied list.
	/// </summary>
	public void Clear()
	{
		if (cards == null)
			cards = new List<Card>();

		for (int i = 0; i < c_numberOfSuits; i++)
			suitCounts[i] = 0;
		for (int i = 0; i < c_cardsPerSuit; i++)
			valueCounts[i] = 0;

		cards.Clear();
	}

	public bool Contains(Card item)
	{
		return cards.Contains(item);
	}

	public void CopyTo(Card[] array, int arrayIndex)
	{
		cards.CopyTo(array, arrayIndex);
	}

	public void SetCardState(Card item, CardState state)
	{
		item.SetState(state);
	}

	public int Count
	{
		get { return cards.Count; }
	}

	public bool IsReadOnly
	{
		get { return false; }
	}

	/// <summary>
	/// The order Hearts, Spades, Diamonds, Clubs matches suitCounts; a combined or empty suit value
	/// gives -1.
	/// </summary>
	public static int SuitToSuitIndex(Suit suit)
	{
		switch (suit)
		{
			case Suit.Hearts:
				return 0;
			case Suit.Spades:
				return 1;
			case Suit.Diamonds:
				return 2;
			case Suit.Clubs:
				return 3;
		}

		return -1;
	}

	/// <summary>
	/// Picks one flag from a combination in the order Clubs, Hearts, Spades, Diamonds, which
	/// differs from the index order: Hearts with Clubs gives Clubs.
	/// </summary>
	public static Suit GetSingleSuitFrom(Suit suit)
	{
		if ((suit & Suit.Clubs) != 0)
			return Suit.Clubs;
		if ((suit & Suit.Hearts) != 0)
			return Suit.Hearts;
		if ((suit & Suit.Spades) != 0)
			return Suit.Spades;
		if ((suit & Suit.Diamonds) != 0)
			return Suit.Diamonds;
		return Suit.None;
	}

	/// <summary>
	/// Inverse of SuitToSuitIndex; an index outside 0..3 gives None.
	/// </summary>
	public static Suit SuitIndexToSuit(int index)
	{
		switch (index)
		{
			case 0:
				return Suit.Hearts;
			case 1:
				return Suit.Spades;
			case 2:
				return Suit.Diamonds;
			case 3:
				return Suit.Clubs;
		}

		return Suit.None;
	}

	/// <summary>
	/// Ace is 0 and King is 12, matching valueCounts; any other value gives -1.
	/// </summary>
	public static int CardValueToCardValueIndex(CardValue value)
	{
		switch (value)
		{
			case CardValue.Ace:
				return 0;
			case CardValue.Two:
				return 1;
			case CardValue.Three:
				return 2;
			case CardValue.Four:
				return 3;
			case CardValue.Five:
				return 4;
			case CardValue.Six:
				return 5;
			case CardValue.Seven:
				return 6;
			case CardValue.Eight:
				return 7;
			case CardValue.Nine:
				return 8;
			case CardValue.Ten:
				return 9;
			case CardValue.Jack:
				return 10;
			case CardValue.Queen:
				return 11;
			case CardValue.King:
				return 12;
		}

		return -1;
	}

	/// <summary>
	/// Inverse of CardValueToCardValueIndex; an index outside 0..12 gives None.
	/// </summary>
	public static CardValue CardValueIndexToCardValue(int index)
	{
		switch (index)
		{
			case 0:
				return CardValue.Ace;
			case 1:
				return CardValue.Two;
			case 2:
				return CardValue.Three;
			case 3:
				return CardValue.Four;
			case 4:
				return CardValue.Five;
			case 5:
				return CardValue.Six;
			case 6:
				return CardValue.Seven;
			case 7:
				return CardValue.Eight;
			case 8:
				return CardValue.Nine;
			case 9:
				return CardValue.Ten;
			case 10:
				return CardValue.Jack;
			case 11:
				return CardValue.Queen;
			case 12:
				return CardValue.King;
		}

		return CardValue.None;
	}

	#region Exposed Functions

	[ExposedFunction("Cards/Most Common Suits", "Cards/Suits/Most Common Suits")]
	public static Suit GetMostCommonSuits(CardsRef cards) => cards.value.GetMostCommonSuits();

	[ExposedFunction("Cards/Highest Value", "Cards/Values/Highest Value")]
	public static CardValue GetHighestValue(CardsRef cards) => cards.value.GetHighestValue();

	[ExposedFunction("Cards/Highest Suits", "Cards/Suits/Highest Suits")]
	public static Suit GetHighestSuits(CardsRef cards) => cards.value.GetHighestSuits();

	/// <summary>
	/// Only the first flag found, in Hearts, Spades, Diamonds, Clubs order, is counted, so Hearts
	/// with Clubs returns the Hearts tally alone; a value with none of the four returns 0.
	/// </summary>
	[ExposedFunction("Cards/Count of Suit", "Cards/Suits/Count of Suit")]
	public static int GetCountOfSuit(CardsRef cards, SuitRef suit)
	{
		int index = -1;
		if ((suit.value & Suit.Hearts) != 0)
			index = 0;
		else if ((suit.value & Suit.Spades) != 0)
			index = 1;
		else if ((suit.value & Suit.Diamonds) != 0)
			index = 2;
		else if ((suit.value & Suit.Clubs) != 0)
			index = 3;

		if (index != -1)
			return cards.value.suitCounts[index];
		return 0;
	}

	/// <summary>
	/// A value with no index, such as None, returns 0 instead of reading the array.
	/// </summary>
	[ExposedFunction("Cards/Count of Value", "Cards/Values/Count of Value")]
	public static int GetCountOfValue(CardsRef cards, CardValueRef cardValue)
	{
		int index = CardValueToCardValueIndex(cardValue);
		if (index != -1)
			return cards.value.valueCounts[index];
		return 0;
	}

	[ExposedFunction("Cards/Count Marked", "Cards/Marking/Count Marked")]
	public static int GetCountMarked(CardsRef cards) => cards.value.markedCount;

	[ExposedFunction("Cards/Marked Only Aces", "Cards/Marking/Marked Only Aces")]
	public static bool MarkedOnlyAces(CardsRef cards) => cards.value.HasMarkedOnlyAces();

	[ExposedFunction("Cards/Count Painted", "Cards/Painting/Count Painted")]
	public static int GetCountPainted(CardsRef cards) => cards.value.paintedCount;

	[ExposedFunction("Cards/Is Card Painted", "Cards/Painting/Is Card Painted")]
	public static bool IsCardPainted(CardRef card) => card.value.isPaintMarked;

	[ExposedFunction("Cards/Bent Forward Count", "Cards/Bending/Bent Forward Count")]
	private static int GetBentForwardCount(CardsRef cards) => cards.value.bentForwardCount;

	[ExposedFunction("Cards/Bent Backward Count", "Cards/Bending/Bent Backward Count")]
	private static int GetBentBackwardCount(CardsRef cards) => cards.value.bentBackwardCount;

	/// <summary>
	/// The top is the last list index, so an empty pile gives -1.
	/// </summary>
	[ExposedFunction("Cards/Top of Deck Index", "Cards/Deck/Top of Deck Index")]
	public static int TopOfDeckIndex(CardsRef cards) => cards.value.Count - 1;

	[ExposedFunction("Cards/Random Middle Of Deck Index", "Cards/Deck/Random Middle Of Deck Index")]
	public static int RandomMiddleOfDeckIndex(CardsRef cards) => RandomMiddleOfDeckIndex(cards.value);
	/// <summary>
	/// Truncated and clamped to 1 through Count - 2, so the bottom and top positions are never
	/// chosen; with 52 cards the result lies in 1..50.
	/// </summary>
	public static int RandomMiddleOfDeckIndex(Cards cards) => (int)Mathf.Clamp(Mathf.Lerp(0, cards.Count, Util.Rand(25, 0.75f)), 1, cards.Count - 2);

	[ExposedFunction("Cards/Cards Are Empty", "Cards/Deck/Cards Are Empty")]
	public static bool CardsAreEmpty(CardsRef cards) => cards.value.Count == 0;

	[ExposedFunction("Cards/Card At Position", "Cards/Deck/Card At Position")]
	public static Card CardAtPosition(CardsRef cards, IntRef position) => cards.value[position];

	/// <summary>
	/// Returns the lowest-index card that meets the constraint, or null if none does.
	/// </summary>
	[ExposedFunction("Cards/Get Card With Constraint", "Cards/Deck/Get Card With Constraint")]
	public static Card GetCardWithConstraint(CardsRef cards, CardConstraintRef constraint)
	{
		for (int i = 0; i < cards.value.Count; i++)
			if (constraint.value.IsSatisfiedByCard(cards.value[i]))
				return cards.value[i];

		return null;
	}

	/// <summary>
	/// Returns 0 when the ref holds no Cards.
	/// </summary>
	[ExposedFunction("Cards/Cards Count", "Cards/Deck/Cards Count")]
	public static int CardAtPosition(CardsRef cards) => cards.value?.Count ?? 0;

	/// <summary>
	/// A null pile gives false, since the lifted comparison with Tracked is then false. The index
	/// counts from the bottom.
	/// </summary>
	[ExposedFunction("Cards/Card Tracked At Position", "Cards/Deck/Is Card Tracked At Position")]
	public static bool CardTrackedAtPosition(CardsRef cards, IntRef index) => cards.value?[index].cardState == CardState.Tracked;

	/// <summary>
	/// The position is a list index from the bottom, matched with ==; a card that is absent gives
	/// 0, the same as the bottom card.
	/// </summary>
	[ExposedFunction("Cards/Card Position", "Cards/Deck/Card Position")]
	public static int CardIndex(CardsRef cards, CardRef card)
	{
		int index = 0;
		for (int i = 0; i < cards.value.Count; i++)
		{
			if (cards.value[i] == card.value)
			{
				index = i;
				break;
			}
		}

		return index;
	}

	/// <summary>
	/// Scans painted cards from the bottom up, keeps the best one by the ranking below, and stops
	/// at the first painted Ace. Painted Jack, King, Queen in that order yield King.
	/// </summary>
	[ExposedFunction("Cards/Highest Card In Hand Painted", "Cards/Painting/Highest Card")]
	public static CardValue HighestPaintedCardInHand(CardsRef cards)
	{
		Card heldCard = null;
		for (int i = 0; i < cards.value.Count; i++)
			if (cards.value[i].isPaintMarked)
			{
				if (heldCard == null)
					heldCard = cards.value[i];
				else
				{
					Card card = cards.value[i];
					// Only court cards and Aces are ranked. Once a number card is held, it is
					// never replaced. If no card is painted, heldCard stays null and None is
					// returned.
					if (heldCard.value == CardValue.Jack)
					{
						if (card.value == CardValue.Queen || card.value == CardValue.King || card.value == CardValue.Ace)
							heldCard = card;
					}
					else if (heldCard.value == CardValue.Queen)
					{
						if (card.value == CardValue.King || card.value == CardValue.Ace)
							heldCard = card;
					}
					else if (heldCard.value == CardValue.King)
					{
						if (card.value == CardValue.Ace)
							heldCard = card;
					}
				}

				if (heldCard.value == CardValue.Ace)
					break;
			}

		return heldCard?.value ?? CardValue.None;
	}

	/// <summary>
	/// Stops at the first repeated id, and an empty pile gives false. It shares duplicateChecker
	/// with duplicateCount.
	/// </summary>
	[ExposedFunction("Cards/Has Duplicates", "Cards/Deck/Has Duplicates")]
	public static bool CardsHasDuplicates(CardsRef cards)
	{
		duplicateChecker.Clear();
		foreach (var card in cards.value)
		{
			if (duplicateChecker.Contains(card.id))
				return true;
			duplicateChecker.Add(card.id);
		}

		return false;
	}

	/// <summary>
	/// Unbent cards are skipped here and in the incorrect count, so the two counts split the bent
	/// cards between them.
	/// </summary>
	[ExposedFunction("Cards/Count Bent Correctly", "Cards/Bending/Count Bent Correctly")]
	public static int GetCountCorrectlyBent(CardsRef cards, BentCardsDataRef desiredBending)
	{
		int count = 0;
		foreach (var card in cards.value)
		{
			if (card.bend == Bend.NotBent)
				continue;
			if (desiredBending.value.IsCardBentCorrectly(card))
				count++;
		}

		return count;
	}

	[ExposedFunction("Cards/Count Bent Incorrectly", "Cards/Bending/Count Bent Incorrectly")]
	public static int GetCountIncorrectlyBent(CardsRef cards, BentCardsDataRef desiredBending)
	{
		int count = 0;
		foreach (var card in cards.value)
		{
			if (card.bend == Bend.NotBent)
				continue;
			if (!desiredBending.value.IsCardBentCorrectly(card))
				count++;
		}

		return count;
	}

	/// <summary>
	/// Each painted card is graded again through CheckCardPainting before its flag is read. That
	/// overwrites any earlier grading on the card and logs one line per card.
	/// </summary>
	[ExposedFunction("Cards/Count Painted Correctly", "Cards/Painting/Count Painted Correctly")]
	public static int GetCountCorrectlyPainted(CardsRef cards, PaintedCardsDataRef desiredMarking)
	{
		int count = 0;
		foreach (var card in cards.value)
			if (card.isPaintMarked)
			{
				CheckCardPainting(card, desiredMarking);
				count += card.isPaintedCorrectly ? 1 : 0;
			}

		return count;
	}

	/// <summary>
	/// Reads isPaintedIncorrectly after the same grading; this is a separate flag on the card from
	/// isPaintedCorrectly.
	/// </summary>
	[ExposedFunction("Cards/Count Painted Incorrectly", "Cards/Painting/Count Painted Incorrectly")]
	public static int GetCountIncorrectlyPainted(CardsRef cards, PaintedCardsDataRef desiredMarking)
	{
		int count = 0;
		foreach (var card in cards.value)
			if (card.isPaintMarked)
			{
				CheckCardPainting(card, desiredMarking);
				count += card.isPaintedIncorrectly ? 1 : 0;
			}

		return count;
	}

	[ExposedFunction("Cards/Count Painted Matching Constraint", "Cards/Painting/Count Painted Matching Constraint")]
	public static int GetCountPaintedMatchingConstraint(CardsRef cards, CardConstraintRef constraint)
	{
		int count = 0;
		foreach (var card in cards.value)
			if (card.isPaintMarked)
				if (constraint.value.IsSatisfiedByCard(card))
					count++;

		return count;
	}

	/// <summary>
	/// Writes each card into parameterCard and reads condition once per card straight after;
	/// parameterCard still holds the last card afterwards.
	/// </summary>
	[ExposedFunction("Cards/Count Matching Condition", "Cards/Deck/Count Matching Condition")]
	public static int CountMatchingCondition(CardsRef cards, CardVar parameterCard, BoolRef condition)
	{
		int count = 0;
		foreach (var card in cards.value)
		{
			parameterCard.value = card;
			if (condition)
				count++;
		}

		return count;
	}

	/// <summary>
	/// Compares with == Tracked, so a state that combines Tracked with other flags is not counted
	/// here.
	/// </summary>
	[ExposedFunction("Cards/Tracked Card Count", "Cards/Tracked Card Count")]
	public static int TrackedCardsCount(CardsRef cards)
	{
		int count = 0;
		foreach (var card in cards.value)
			if (card.cardState == CardState.Tracked)
				count++;

		return count;
	}

	/// <summary>
	/// Checks the positions that a round-robin deal gives one seat: playerCount 4, offsetInDeal 1
	/// and handSize 3 give positions 1, 5 and 9, counted from the top when fromTop is set. Tracked
	/// is tested as a flag here.
	/// </summary>
	[ExposedFunction("Cards/Tracked Card Count In Hand", "Cards/Tracked Card Count In Hand")]
	public static int TrackedCardsCountInHand(IntRef playerCount, IntRef offsetInDeal, IntRef handSize, CardsRef cards, BoolRef fromTop)
	{
		int count = 0;
		for (int i = 0; i < handSize; i++)
		{
			int index = offsetInDeal + (i * playerCount);
			if ((cards.value[index, fromTop.value].cardState & CardState.Tracked) != 0)
				count++;
		}

		return count;
	}

	/// <summary>
	/// Every card must be daubed correctly, undaubed ones included; an empty pile gives true.
	/// </summary>
	[ExposedFunction("Cards/Cards Daub Hand Mark Correctly", "Cards/Daub/Cards Daub Hand Mark Correctly")]
	public static bool IsDaubHandMarkCorrectly(CardsRef cards)
	{
		foreach (var card in cards.value)
		{
			if (!card.isDaubedCorrectly)
				return false;
		}

		return true;
	}

	/// <summary>
	/// Only daubed cards are judged, and an empty pile gives true.
	/// </summary>
	[ExposedFunction("Cards/Cards Daub Deck Mark Correctly", "Cards/Daub/Cards Daub Deck Mark Correctly")]
	public static bool IsDaubDeckMarkCorrectly(CardsRef cards)
	{
		foreach (var card in cards.value)
		{
			if (card.DaubMark == Daub.None)
				continue;
			if (!card.isDaubedCorrectly)
				return false;
		}

		return true;
	}

	/// <summary>
	/// True as soon as any undaubed card is an Ace, a court card, or Two through Five.
	/// </summary>
	[ExposedFunction("Cards/Is Possible Daub Marking", "Cards/Daub/Is Possible Daub Marking")]
	public static bool PossibleDaubMarking(CardsRef cards)
	{
		foreach (var card in cards.value)
		{
			if (card.DaubMark == Daub.None)
			{
				if (card.value == CardValue.Ace || card.value == CardValue.King || card.value == CardValue.Queen ||
					card.value == CardValue.Jack || card.value == CardValue.Two || card.value == CardValue.Three ||
					card.value == CardValue.Four || card.value == CardValue.Five)
					return true;
			}
		}

		return false;
	}

	/// <summary>
	/// All returns true for an empty pile, as do the two checks below.
	/// </summary>
	[ExposedFunction("Cards/No Daubed Cards", "Cards/Daub/No Daubed Cards")]
	public static bool NoDaubedCards(CardsRef cards) => cards.value.All(card => card.DaubMark == Daub.None);

	[ExposedFunction("Cards/No Black Daubed Cards", "Cards/Daub/No Black Daubed Cards")]
	public static bool NoBlackDaubedCards(CardsRef cards) => cards.value.All(card => !card.isBlackDaubed);

	[ExposedFunction("Cards/No Red Daubed Cards", "Cards/Daub/No Red Daubed Cards")]
	public static bool NoRedDaubedCards(CardsRef cards) => cards.value.All(card => !card.isRedDaubed);

	/// <summary>
	/// True when any daubed card is an Ace or a court card.
	/// </summary>
	[ExposedFunction("Cards/Daub Has High Card", "Cards/Daub/Daub Has High Card")]
	public static bool HandContainHighDaubCard(CardsRef cards)
	{
		bool containsHighMark = false;
		foreach (var card in cards.value)
		{
			if (card.DaubMark == Daub.None)
				continue;
			else if (card.value == CardValue.Ace || card.value == CardValue.King || card.value == CardValue.Queen || card.value == CardValue.Jack)
			{
				containsHighMark = true;
				break;
			}
		}

		return containsHighMark;
	}

	/// <summary>
	/// True when any daubed card is Two through Five.
	/// </summary>
	[ExposedFunction("Cards/Daub Has Low Card", "Cards/Daub/Daub Has Low Card")]
	public static bool HandContainLowDaubCard(CardsRef cards)
	{
		bool containsHighMark = false;
		foreach (var card in cards.value)
		{
			if (card.DaubMark == Daub.None)
				continue;
			else if (card.value == CardValue.Two || card.value == CardValue.Three || card.value == CardValue.Four || card.value == CardValue.Five)
			{
				containsHighMark = true;
				break;
			}
		}

		return containsHighMark;
	}

	/// <summary>
	/// Returns the hand at the first seat whose talker matches; with no match it returns null.
	/// </summary>
	[ExposedFunction("Table/Get Player Hand", "Table/Get Player Hand")]
	public static Cards GetHandFromTable(TableDataRef table, TalkerRef talker)
	{
		for (int i = 0; i < table.value.seats.Length; i++)
			if (table.value.seats[i].talker == talker.value) return table.value.seats[i].hand;
		return default;
	}
	#endregion

	/// <summary>
	/// Builds toCards from a fresh unshuffled 52-card deck, picking for each card in fromCards, in
	/// order, the fresh card with the same value and suit. The copies are new Card objects, so the
	/// originals' states and marks are not on them, and a second copy of the same card finds no
	/// match and is left out.
	/// </summary>
	public void CopyCardsDeck(CardsVar fromCards, CardsVar toCards)
	{
		toCards.value = new Cards();
		toCards.value.FreshDeck(false);
		var storage = new Cards();

		for (int i = 0; i < fromCards.value.Count; i++)
			for (int j = 0; j < toCards.value.Count; j++)
				if (fromCards.value[i].value == toCards.value[j].value && fromCards.value[i].suit == toCards.value[j].suit)
				{
					storage.Add(toCards.value.Take(j));
					break;
				}

		toCards.value.Clear();
		toCards.value = storage;
	}

	#region Helper functions

	/// <summary>
	/// Tests every markData entry against the card's value, suit or both, and later matches
	/// overwrite earlier ones, so the last match sets the wanted points. A match grades the card
	/// against those points, no match calls SetPaintedCorrectly(false), and each painted card logs
	/// its result.
	/// </summary>
	private static void CheckCardPainting(Card card, PaintedCardsDataRef desiredMarking)
	{
		if (card.isPaintMarked)
		{
			bool foundMarking = false;
			CardMarkingDataRef targetForPoints = null;
			foreach (var marking in desiredMarking.value.markData)
			{
				switch (marking.toPaint)
				{
					case PaintedCardsData.ToPaint.Value:
						if (marking.values.Contains(card.value))
						{
							foundMarking = true;
							targetForPoints = marking.marking;
						}
						break;
					case PaintedCardsData.ToPaint.Suit:
						if (marking.suits.Contains(card.suit))
						{
							foundMarking = true;
							targetForPoints = marking.marking;
						}
						break;
					case PaintedCardsData.ToPaint.Both:
						if (marking.values.Contains(card.value) && marking.suits.Contains(card.suit))
						{
							foundMarking = true;
							targetForPoints = marking.marking;
						}
						break;
				}
			}

			if (foundMarking)
				card.SetIsPaintedCorrectly(targetForPoints.value.points);
			else
				card.SetPaintedCorrectly(false);
			Debug.Log("[CheckCardPainting] " + (card.isPaintedCorrectly ? "<color=green>Correct</color>" : "<color=red>Incorrect</color>") + ": " + $"{card}: is={card.markedPoints} | " + "wants=" + (foundMarking ? targetForPoints.value.points.ToString() : "Unpainted"));
		}
	}

	/// <summary>
	/// True for an empty pile or one with no marked cards.
	/// </summary>
	private bool HasMarkedOnlyAces()
	{
		foreach (var card in cards)
			if (card.isMarked && card.value != CardValue.Ace)
				return false;
		return true;
	}

	/// <summary>
	/// Tied suits are combined as flags, so tallies 3, 5, 5, 1 give Spades and Diamonds. With no
	/// counted cards every tally is 0, so all four suits come back.
	/// </summary>
	public Suit GetMostCommonSuits()
	{
		Suit suits = Suit.None;
		var maxValue = Mathf.Max(suitCounts);
		for (int i = 0; i < c_numberOfSuits; i++)
			if (suitCounts[i] == maxValue)
				suits |= SuitIndexToSuit(i);
		return suits;
	}

	/// <summary>
	/// Collects the suits of every card at the highest value, with Ace ranked highest, and stops
	/// once the set equals Suit.All.
	/// </summary>
	public Suit GetHighestSuits()
	{
		Suit suits = Suit.None;
		var highestValue = CardValueToCardValueIndex(GetHighestValue());
		foreach (var card in cards)
		{
			if (card.valueIndex == highestValue)
				suits |= card.suit;
			if (suits == Suit.All)
				break;
		}

		return suits;
	}

	/// <summary>
	/// Ace outranks King: Ace and King give Ace, while Seven and Queen give Queen. A pile made only
	/// of duds gives None.
	/// </summary>
	private CardValue GetHighestValue()
	{
		if (Count == 0)
			return CardValue.None;
		if (valueCounts[0] > 0) // Ace go brrrrr
			return CardValue.Ace;
		for (int i = valueCounts.Length - 1; i >= 0; i--)
			if (valueCounts[i] > 0)
				return CardValueIndexToCardValue(i);
		return CardValue.None;
	}

	#endregion

	public static Cards GetPrologueCards()
	{
		var cards = new Cards();
		cards.PrologueCards();
		return cards;
	}

	/// <summary>
	/// Replaces the contents with four fixed cards; the Jack of Hearts, added last, sits on top.
	/// </summary>
	public void PrologueCards()
	{
		Clear();

		Add(new Card(CardValue.King, Suit.Spades));
		Add(new Card(CardValue.Nine, Suit.Clubs));
		Add(new Card(CardValue.Queen, Suit.Diamonds));
		Add(new Card(CardValue.Jack, Suit.Hearts));
	}

	/// <summary>
	/// Adds one card per id 0..51 through Add, so the tallies fill as well; shuffling also resets
	/// card states.
	/// </summary>
	public void FreshDeck(bool shuffle = false)
	{
		Clear();
		for (int i = 0; i < c_cardsInDeck; i++)
			Add(new Card(i));
		if (shuffle)
			Shuffle();
	}

	/// <summary>
	/// Keeps the ids whose remainder mod 13 is 0 or 6 through 12, which is eight from each group of
	/// 13 and 32 cards in all.
	/// </summary>
	public void Fresh32Deck(bool shuffled = false)
	{
		Clear();
		for (int i = 0; i < c_cardsInDeck; i++)
		{
			int value = i % c_cardsPerSuit;
			if (value < 1 || value > 5)
				Add(new Card(i));
		}

		if (shuffled)
			Shuffle();
	}

	/// <summary>
	/// Goes through the indexer setter, so the tallies are adjusted on each write and end
	/// unchanged.
	/// </summary>
	public void SwapCardsAt(int index1, int index2, bool fromTop = false)
	{
		var storage = this[index1, fromTop];
		this[index1, fromTop] = this[index2, fromTop];
		this[index2, fromTop] = storage;
	}

	/// <summary>
	/// Marks the first count cards as Tracked, counting from the top by default.
	/// </summary>
	public void Track(int count, bool fromTop = true)
	{
		for (int i = 0; i < count; i++)
			this[i, fromTop].SetState(CardState.Tracked);
	}

	/// <summary>
	/// Counts the cards of the passed variable, not of this pile.
	/// </summary>
	public int TrackedCount(CardsVar cardsRef)
	{
		int count = 0;
		foreach (var card in cardsRef.value)
			if (card.cardState == CardState.Tracked)
				count++;
		return count;
	}

	/// <summary>
	/// Fisher-Yates shuffle limited to one seat's dealt positions counted from the top: playerCount
	/// 4, offsetInDeal 1 and handSize 3 permute the cards at 1, 5 and 9 among themselves, and every
	/// other card stays put. Random.Range excludes its int upper bound, so j runs 0..handSize - i -
	/// 1.
	/// </summary>
	public static void ShuffleHandInDeck(Cards deck, int playerCount, int offsetInDeal, int handSize)
	{
		for (int i = 0; i < handSize; i++)
		{
			int j = UnityEngine.Random.Range(0, handSize - i);
			int index1 = offsetInDeal + (j * playerCount);
			int index2 = offsetInDeal + ((handSize - i - 1) * playerCount);
			deck.SwapCardsAt(index1, index2, true);
		}
	}

	/// <summary>
	/// With an odd count the middle card is never swapped.
	/// </summary>
	public void Reverse()
	{
		for (int i = 0; i < Count / 2; i++)
			SwapCardsAt(i, Count - 1 - i, false);
	}

	/// <summary>
	/// The for has no increment; each Take lowers Count, so it ends once no card remains at
	/// cutIndex. Ten cards cut at 4 become 4..9 then 0..3, moved back with Take instead of Clear.
	/// </summary>
	public void Cut(int cutIndex)
	{
		Cards top = new Cards();
		for (int i = cutIndex; i < Count;)
			top.Add(Take(cutIndex));
		while (Count > 0)
			top.Add(Take(0));
		while (top.Count > 0)
			Add(top.Take(0));
	}

	/// <summary>
	/// Cuts one position higher: ten cards with cutIndex 4 become 5..9 then 0..4.
	/// </summary>
	public void CutAbove(int cutIndex)
	{
		Cut(cutIndex + 1);
	}

	/// <summary>
	/// JsonUtility needs an object at the top level, so the list of card strings sits in this
	/// struct.
	/// </summary>
	[Serializable]
	public struct SaveData
	{
		public List<string> Cards;
	}

	/// <summary>
	/// Saves one string per card, in bottom-to-top order.
	/// </summary>
	public string Serialise()
	{
		var save = new SaveData()
		{
			Cards = cards.Select(c => c.Serialise()).ToList()
		};

		return JsonUtility.ToJson(save);
	}

	/// <summary>
	/// Clears first, then builds each card from new Card(0), fills it with Deserialise and adds it,
	/// so the order is restored and the tallies are recomputed.
	/// </summary>
	public void Deserialise(string json)
	{
		var load = JsonUtility.FromJson<SaveData>(json);
		Clear();
		foreach (var s in load.Cards)
		{
			var c = new Card(0);
			c.Deserialise(s);
			Add(c);
		}
	}
}
