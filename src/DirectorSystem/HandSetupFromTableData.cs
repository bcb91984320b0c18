/*
 * Finds the first seat whose talker matches and collects that seat's hand into the hand variable,
 * then finishes. The talker to match is either a directly assigned one or the one in talkerRef.
 * Later seats with the same talker are ignored, and no match leaves the hand unchanged.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Table/Setup Hand")]
    class HandSetupFromTableData : Direction
    {
        [SerializeField] private TableDataVar cards;
        [SerializeField] private TalkerRef talkerRef;
        [SerializeField] private bool useTalkerDirectly;
        [SerializeField] private Talker talker;
        [SerializeField] private CardsVar hand;

        public override void Start()
        {
            foreach (TableData.Seat seat in cards.value.seats)
            {
                // This branch always continues or breaks, so talkerRef is never compared in direct
                // mode.
                if (useTalkerDirectly)
                {
                    if (seat.talker != talker) continue;

                    hand.value.CollectFrom(new[] { seat.hand.value });

                    break;
                }

                if (seat.talker != talkerRef.value) continue;

                hand.value.CollectFrom(new[] { seat.hand.value });

                break;
            }

            Stop();
        }
    }
}
