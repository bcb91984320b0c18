/*
 * Unlocks when a set of boolean references combine to true at the moment any of several game
 * events is raised. Activation registers this object with each listed event. On each event,
 * OnEventRaised combines all values with the chosen And or Or operator and raises Triggered if the
 * result is true. The values are read only when an event arrives.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Achievements
{
    // ##################################################
    // ##################################################
    /// <summary>
    /// Achievement when several variables are all true.
    /// </summary>
    [CreateAssetMenu(fileName = "Var Array Achievement", menuName = "Achievements/Var Array Achievement")]
    public class VarArrayAchievement : Achievement, IGameEventListener
    {
        /// <summary>
        /// Chooses how OnEventRaised combines the values.
        /// </summary>
        private enum Operators
        {
            /// <summary>
            /// Boolean 'and' the results together to trigger the achievement.
            /// </summary>
            And,

            /// <summary>
            /// Boolean 'or' the results together to trigger the achievement.
            /// </summary>
            Or,
        }


        // ##################################################
        // ##################################################
        /// --------------------------------------------------
        /// <summary>
        /// GameEvents that trigger the checking of the value of all the variables.
        /// </summary>
        [SerializeField] private List<GameEvent> m_Triggers = new();

        /// <summary>
        /// Defaults to And, the first enum member.
        /// </summary>
        [Header("Settings")]
        [SerializeField] private Operators m_Operator = default;

        /// --------------------------------------------------
        /// <summary>
        /// The values checked when a trigger activates.
        /// </summary>
        [SerializeField] private BoolRef[] m_Values;


        // ##################################################
        // ##################################################
        public override void OnActivated()
        {
            base.OnActivated();

            foreach (var trigger in m_Triggers)
            {
                trigger.Ref()?.RegisterListener(this);
            }
        }

        public override void OnDeactivated()
        {
            base.OnDeactivated();

            foreach (var trigger in m_Triggers)
            {
                trigger.Ref()?.UnregisterListener(this, true);
            }
        }


        // ##################################################
        // ##################################################
        public void OnEventRaised(GameEvent raisedEvent)
        {
            var triggered = false;

            switch (m_Operator)
            {
                case Operators.And:
                    triggered = And(m_Values);
                    break;

                case Operators.Or:
                    triggered = Or(m_Values);
                    break;
            }

            // Fires again on every event while the combination stays true; the manager ignores
            // repeats once the achievement is achieved.
            if (triggered)
            {
                RaiseTriggered();
            }
        }


        // ##################################################
        // ##################################################
        private static bool And(IEnumerable<BoolRef> values)
        {
            // Stops at the first false value. Null entries are skipped rather than counted as
            // false, and an empty array gives true. For example, true, null, true yields true, and
            // no values at all also triggers.
            foreach (var value in values)
            {
                if (value != null && !value.value)
                {
                    return false;
                }
            }

            return true;
        }

        private static bool Or(IEnumerable<BoolRef> values)
        {
            // Stops at the first true value. Null entries are skipped, and an empty array gives
            // false. For example, false, null, true yields true.
            foreach (var value in values)
            {
                if (value != null && value.value)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
