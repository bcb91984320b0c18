/*
 * Hands the deck, player count, deal offset and hand size to the static Cards.ShuffleHandInDeck,
 * which works on the deck held by the CardsVar, then calls Stop in the same call.
 */
namespace DirectorSystem
{
    using UnityEngine;
    [CreateDirectionMenu("Cards/Shuffle Hand In Deck")]
    class ShuffleHandInDeck : Direction
    {
        [SerializeField] private CardsVar deck;
        [SerializeField] private IntRef playerCount;
        [SerializeField] private IntRef offsetInDeal;
        [SerializeField] private IntRef handSize;  //how many cards being dealt

        public override void Start()
        {
            Cards.ShuffleHandInDeck(deck, playerCount, offsetInDeal, handSize);
            Stop();
        }
    }
}
