using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Achievements
{
    // ##################################################
    // ##################################################
    /// <summary>
    /// Achievement when the player reaches a specific result in a 'visit' via a dialogue trigger.
    /// </summary>
    [CreateAssetMenu(fileName = "Dialogue Scene Result Achievement", menuName = "Achievements/Dialogue Scene Result Achievement")]
    public class DialogueSceneResultAchievement : Achievement, IGameEventListener
    {
        /// <summary>
        /// Identifies one visit by location plus visit number. The pair is passed straight to
        /// GetVisitResult.
        /// </summary>
        [Serializable]
        private struct Visit
        {
            public MapLocation m_Location;
            public int m_VisitID;
        }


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

        /// --------------------------------------------------
        /// <summary>
        /// List of visits that will be checked to trigger the achievement.
        /// </summary>
        [Tooltip("List of visits that will be checked to trigger the achievement.")]
        [SerializeField] private List<Visit> m_Visits = default;

        /// --------------------------------------------------
        /// <summary>
        /// The result flags that the visits must satisfy to trigger the achievement.
        /// </summary>
        [Tooltip("The result flags that the visits must satisfy to trigger the achievement.")]
        [SerializeField] private MapVisitResult m_Result = default;


        /// <inheritdoc/>
        public override void OnActivated()
        {
            base.OnActivated();

            // Checks run only when a line plays, not when the map state changes.
            m_DialogueLineID.Ref()?.RegisterListener(this);
        }

        /// <inheritdoc/>
        public override void OnDeactivated()
        {
            base.OnDeactivated();

            m_DialogueLineID.Ref()?.UnregisterListener(this, true);
        }


        /// <inheritdoc/>
        public void OnEventRaised(GameEvent raisedEvent)
        {
            var dialogueID = m_DialogueLineID.Ref()?.value;
            if (m_LineIDs.Contains(dialogueID))
            {
                // Both conditions must hold: the line matches and every listed visit has the
                // flags. An empty m_Visits passes All, so then the line alone triggers.
                if (MapManager.Instance.Ref()?.State != null
                    && m_Visits.All(v => IsSatisfied(v, m_Result)))
                {
                    RaiseTriggered();
                }
            }
        }


        // ##################################################
        // ##################################################
        private bool IsSatisfied(Visit visit, MapVisitResult value)
        {
            // Callers must check State for null first. This reads State directly without a guard.
            var visitResult = MapManager.Instance.State.GetVisitResult(visit.m_Location, visit.m_VisitID);
            // HasFlag needs every bit of value set. With m_Result at zero, every visit is
            // satisfied.
            return visitResult.HasFlag(value);
        }
    }
}
