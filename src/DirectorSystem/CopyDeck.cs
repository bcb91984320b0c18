/*
 * Copies one card variable's deck into another through the source value's CopyCardsDeck, then
 * completes; nothing is copied when the source variable or its value is missing.
 */
using UnityEngine;

namespace DirectorSystem {
    
    [CreateDirectionMenu("Cards/Copy Deck")]
    class CopyDeck : Direction {
        
        [SerializeField]
        CardsVar from = default;
        [SerializeField]
        CardsVar to = default;
        
        public override void Start() {
            from.Ref()?.value?.CopyCardsDeck(from, to);
            
            Stop();
        }
    }
}
