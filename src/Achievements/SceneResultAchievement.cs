/*
 * Unlocks when configured map visits reach a required result. On activation it subscribes to the
 * map manager's StateChanged event. Every change re-evaluates the listed visits against the
 * required result flags, combines the checks with All or Any logic, and raises Triggered when the
 * combination holds. Each visit is looked up in the current map state by its location and visit
 * ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Achievements
{
    // ##################################################
    // ##################################################
    /// <summary>
    /// Achievement when the player reaches a specific result in a 'visit'.
    /// </summary>
    [CreateAssetMenu(fileName = "Scene Result Achievement", menuName = "Achievements/Scene Result Achievement")]
    public class SceneResultAchievement : Achievement
    {
        /// <summary>
        /// Selects how the per-visit checks combine in MapState_Changed.
        /// </summary>
        private enum Logics
        {
            /// <summary>
            /// All visits must satisfy the result.
            /// </summary>
            All,

            /// <summary>
            /// Any visit must satisfy the result.
            /// </summary>
            Any,
        }


        [Serializable]
        private struct Visit
        {
            public MapLocation m_Location;
            public int m_VisitID;
        }


        // ##################################################
        // ##################################################
        /// --------------------------------------------------
        /// <summary>
        /// List of visits that will be checked to trigger the achievement.
        /// </summary>
        [Tooltip("List of visits that will be checked to trigger the achievement.")]
        [Header("Settings")]
        [SerializeField] private List<Visit> m_Visits = default;

        /// --------------------------------------------------
        /// <summary>
        /// The result flags that the visits must satisfy to trigger the achievement.
        /// </summary>
        [Tooltip("The result flags that the visits must satisfy to trigger the achievement.")]
        [SerializeField] private MapVisitResult m_Result = default;

        /// <summary>
        /// Defaults to All, the first enum member.
        /// </summary>
        [SerializeField] private Logics m_Logic = default;


        // ##################################################
        // ##################################################
        public override void OnActivated()
        {
            base.OnActivated();

            var mapManager = MapManager.Instance;
            if (mapManager != null)
            {
                // The subscription happens only if the map manager exists when the achievement is
                // activated; otherwise no state changes reach this achievement.
                mapManager.StateChanged += MapState_Changed;
            }
        }

        public override void OnDeactivated()
        {
            base.OnDeactivated();

            var mapManager = MapManager.Instance;
            if (mapManager != null)
            {
                mapManager.StateChanged -= MapState_Changed;
            }
        }


        // ##################################################
        // ##################################################
        private void MapState_Changed()
        {
            // Without map state, IsSatisfied has nothing to look visits up in, so nothing is
            // evaluated.
            if (MapManager.Instance.Ref()?.State != null)
            {
                var satisfied = false;

                switch (m_Logic)
                {
                    case Logics.All:
                        // With an empty visit list, All returns true, so the achievement fires on
                        // the first state change.
                        satisfied = m_Visits.All(v => IsSatisfied(v, m_Result));
                        break;

                    case Logics.Any:
                        // With an empty visit list, Any returns false, so the achievement never
                        // fires.
                        satisfied = m_Visits.Any(v => IsSatisfied(v, m_Result));
                        break;
                }

                if (satisfied)
                {
                    // This may fire again on later state changes; the manager ignores repeats once
                    // the achievement is achieved.
                    RaiseTriggered();
                }
            }
        }


        // ##################################################
        // ##################################################
        private static bool IsSatisfied(Visit visit, MapVisitResult value)
        {
            var visitResult = MapManager.Instance.State.GetVisitResult(visit.m_Location, visit.m_VisitID);
            // HasFlag requires every bit of the required value. A requirement of 3 (bits 1 and 2)
            // is met by a result of 7 but not by 1, and a requirement of 0 is met by any result.
            return visitResult.HasFlag(value);
        }
    }
}
