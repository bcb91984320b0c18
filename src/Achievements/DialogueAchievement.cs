/*
 * Unlocks when the dialogue system reports a line whose ID is in a configured list. Activation
 * registers this object as a listener on the shared line-ID variable. Each time that variable
 * raises its event, its current value is compared against the list, and a match calls
 * RaiseTriggered.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Achievements
{
    // ##################################################
    // ##################################################
    /// <summary>
    /// Achievement for a dialogue line being triggered.
    /// </summary>
    [CreateAssetMenu(fileName = "Dialogue Achievement", menuName = "Achievements/Dialogue Achievement")]
    public class DialogueAchievement : Achievement, IGameEventListener
    {
        /// --------------------------------------------------
        /// <summary>
        /// The StringVar object that the dialogue system sets to indicate the playing dialogue line.
        /// </summary>
        [Tooltip("The StringVar object that the dialogue system sets to indicate the playing dialogue line.")]
        [Header("Settings")]
        [SerializeField] private StringVar m_DialogueLineID = default;

        /// --------------------------------------------------
        /// <summary>
        /// List of dialogue IDs that will trigger the achievement.
        /// </summary>
        [Tooltip("List of dialogue IDs that will trigger the achievement.")]
        [SerializeField] private List<string> m_LineIDs = default;


        // ##################################################
        // ##################################################
        public override void OnActivated()
        {
            base.OnActivated();

            // Nothing is registered when no variable is assigned, so the achievement can then
            // never fire.
            m_DialogueLineID.Ref()?.RegisterListener(this);
        }

        public override void OnDeactivated()
        {
            base.OnDeactivated();

            m_DialogueLineID.Ref()?.UnregisterListener(this, true);
        }


        // ##################################################
        // ##################################################
        public void OnEventRaised(GameEvent raisedEvent)
        {
            // The value is read when the event arrives; the raised event argument itself is not
            // inspected.
            var dialogueID = m_DialogueLineID.Ref()?.value;
            // List<string>.Contains uses ordinal string equality, so the match is exact and
            // case-sensitive.
            if (m_LineIDs.Contains(dialogueID))
            {
                // This can fire each time a listed line plays; the manager ignores repeats once
                // the achievement is achieved.
                RaiseTriggered();
            }
        }
    }
}
