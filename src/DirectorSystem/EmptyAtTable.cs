/*
 * Clears every card collection that the table data yields through CardsEnumerable, then finishes
 * in the same call.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Empty At Table")]
    class EmptyAtTable : Direction
    {
        [SerializeField] private TableDataRef tableData;

        public override void Start()
        {
            foreach (var seat in tableData.value.CardsEnumerable)
            {
                seat.Clear();
            }

            Stop();
        }
    }
}
