/*
 * Shuffles the active table's seats in place, then moves chosen talkers onto or away from listed
 * seat indices, one constraint after another. Each constraint finds its talker's current seat and
 * swaps it with a randomly picked target seat. Because of this, a later swap can displace a talker
 * that an earlier constraint placed. A set preventTableReordering flag skips all of this, and the
 * direction stops on both paths.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Table/Reorder Table Seats")]
    class ReorderTableSeats : Direction
    {
        [HideInInspector]
        [SerializeField] BoolVar preventTableReordering;

        [SerializeField] TableDataVar table;

        [Tooltip("Constraints are satisfied in turn, not all at same time!")]
        [SerializeField] ArrangementConstraint[] constraints;

        /// <summary>
        /// Static, so every instance shares it. It is cleared before the loop and after each
        /// excluding constraint, so no candidates carry over between constraints.
        /// </summary>
        static readonly List<int> availablePositions = new List<int>(); // Used to hold seat positions left not to fill for constraints

        public override void Start()
        {
            // If Ref yields null, the flag counts as false and reordering goes ahead.
            if (ObjectExtensions.Ref(preventTableReordering)?.value ?? false)
            {
                Stop();
                return;
            }

            // This is the same array as table.value.seats, not a copy, so the shuffle and the
            // swaps change the table directly.
            TableData.Seat[] newSeatOrdering = table.value.seats;

            Util.FSShuffle(newSeatOrdering);

            // Fill in towns for specific people
            availablePositions.Clear();
            foreach (var constraint in constraints)
            {
                if (constraint.require) // Constrain to given positions
                {
                    // Picks one of the allowed indices at random as the talker's destination.
                    int newPosition = constraint.positions[Util.RandInt(0, constraint.positions.Length)];

                    // Swap talkers
                    TableData.Seat tmpSeat = newSeatOrdering[newPosition];

                    int currentPosition = table.value.GetTalkerPosition(constraint.talker);

                    // The seat found at the target moves to the talker's old index, so every seat
                    // still appears in the array exactly once.
                    newSeatOrdering[newPosition] = newSeatOrdering[currentPosition];
                    newSeatOrdering[currentPosition] = tmpSeat;
                }
                else // Constrain to exclude given positions
                {
                    // Generate possible positions to move into
                    for (int i = 0; i < table.value.seats.Length; i++) // For each position
                    {
                        // Collects every index not listed in positions; for 5 seats with positions
                        // {0, 1}, the candidates are 2, 3 and 4.
                        var isOptionInvalid = false;
                        foreach (var invalidPosition in constraint.positions)
                        {
                            if (invalidPosition.value == i)
                            {
                                isOptionInvalid = true;
                                break;
                            }
                        }

                        if (!isOptionInvalid)
                        {
                            availablePositions.Add(i);
                        }
                    }

                    // Picks a random candidate as the destination, then swaps exactly as in the
                    // require branch.
                    int newPosition = availablePositions[Util.RandInt(0, availablePositions.Count)];

                    // Swap talkers
                    TableData.Seat tmpSeat = newSeatOrdering[newPosition];

                    int currentPosition = table.value.GetTalkerPosition(constraint.talker);

                    newSeatOrdering[newPosition] = newSeatOrdering[currentPosition];
                    newSeatOrdering[currentPosition] = tmpSeat;

                    availablePositions.Clear();
                }
            }

            Stop();
        }

        /// <summary>
        /// One rule for a single talker: with require, the talker ends on one of the listed
        /// positions; otherwise it ends on any seat not listed.
        /// </summary>
        [System.Serializable]
        public class ArrangementConstraint
        {
            public TalkerRef talker;
            [Tooltip("Check to allow only listed positions, leave unchecked to prevent listed positions.")]
            public bool require;
            public IntRef[] positions;
        }
    }
}
