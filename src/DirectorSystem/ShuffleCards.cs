/*
 * Shuffles the Cards held by the CardsVar in place on Start, then calls Stop at once.
 */
namespace DirectorSystem
{
    using UnityEngine;
    [CreateDirectionMenu("Cards/Shuffle")]
    class ShuffleCards : Direction
    {
        [SerializeField] private CardsVar cards;

        public override void Start()
        {
            cards.value.Shuffle();
            Stop();
        }
    }
}
