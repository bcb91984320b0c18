/*
 * Unlocks when a boolean reference is true at the moment any of several game events is raised.
 * Activation registers this object with each listed event. Each event causes one read of the
 * value, and only a true reading raises Triggered.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Achievements
{
    // ##################################################
    // ##################################################
    /// <summary>
    /// Achievement when a variable is true.
    /// </summary>
    [CreateAssetMenu(fileName = "Var Achievement", menuName = "Achievements/Var Achievement")]
    public class VarAchievement : Achievement, IGameEventListener
    {
        /// --------------------------------------------------
        /// <summary>
        /// GameEvents that trigger the checking of the value of the variable.
        /// </summary>
        [SerializeField] private List<GameEvent> m_Triggers = new();

        /// --------------------------------------------------
        /// <summary>
        /// The value checked when a trigger activates.
        /// </summary>
        [Header("Settings")]
        [SerializeField] private BoolRef m_Value;


        // ##################################################
        // ##################################################
        public override void OnActivated()
        {
            base.OnActivated();

            foreach (var trigger in m_Triggers)
            {
                // Unassigned entries in the trigger list are skipped, both here and when
                // unregistering.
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
            // An unassigned value never counts as true, so it never triggers. A value that becomes
            // true without an event is not noticed until the next listed event is raised.
            if (m_Value?.value == true)
            {
                RaiseTriggered();
            }
        }
    }
}
