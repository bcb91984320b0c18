/*
 * Swaps the Cards objects held by two CardsVar on Start through a temporary, so each variable ends
 * up holding the other's cards; then calls Stop.
 */
namespace DirectorSystem
{
    using UnityEngine;
    [CreateDirectionMenu("Cards/Swap Decks")]
    class SwapDecks : Direction
    {
        [SerializeField] private CardsVar deckA;
        [SerializeField] private CardsVar deckB;

        public override void Start()
        {
            Cards temp = deckA.value;
            deckA.value = deckB.value;
            deckB.value = temp;
            Stop();
        }
    }
}
