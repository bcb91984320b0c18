/*
 * Removes the referenced card from the card list and finishes at once.
 */
namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Remove Card")]
    class RemoveCard : Direction
    {
        [UnityEngine.SerializeField] private CardsVar cards;
        [UnityEngine.SerializeField] private CardRef cardToRemove;

        public override void Start()
        {
            cards.value.Remove(cardToRemove);
            Stop();
        }
    }
}
