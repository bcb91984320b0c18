/// <summary>
/// Links a card's index in the deck with its position in play.
/// </summary>
public struct WantedCard
{
    // Which int of the deck this was
    public int deckIndx;
    // Where the card is in the game
    public int cardPos;

    public WantedCard(int d, int c)
    {
        deckIndx = d;
        cardPos = c;
    }
}

/// <summary>
/// Pairs a card with its index.
/// </summary>
public struct CardTrack
{
    public int cardIndex;
    public Card card;

    public CardTrack(int indx, Card c)
    {
        cardIndex = indx;
        card = c;
    }
}
