/*
 * Passes a suspicion value for one visit of a map location to the map manager's state, then stops.
 * The update is skipped when no state is available. Validate checks, in constant mode only, that
 * the visit is non-negative, the location is non-null and the visit is below the location's
 * NumVisits.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Map/Update Persisted Suspicion")]
    class UpdatePersistedSuspicion : Direction
    {
        [SerializeField] MapLocationRef m_MapLocation;
        [SerializeField] IntRef m_Visit;
        [SerializeField] FloatRef m_Suspicion;

        public override void Start()
        {
            var state = MapManager.Instance.Ref()?.State;
            // Without a state nothing is stored, but the direction still stops.
            if (state != null)
                state.UpdateVisitPersistedSuspicion(m_MapLocation, m_Visit, m_Suspicion);

            Stop();
        }

        public override bool Validate()
        {
            if (!base.Validate()) return false;

            bool visitIsConstant = m_Visit._mode == RefMode.Constant;
            bool locationIsConstant = m_MapLocation._mode == RefMode.Constant;
            if (visitIsConstant && m_Visit < 0)
            {
                Debug.LogError($"{nameof(UpdatePersistedSuspicion)} trying to update non-existent visit.", this);
                return false;
            }

            if (locationIsConstant && m_MapLocation.value == null)
            {
                Debug.LogError($"{nameof(UpdatePersistedSuspicion)} has null location.", this);
                return false;
            }

            // This check needs both references in constant mode. For example, visit 2 fails for a
            // location whose NumVisits is 2, because visits start at 0.
            if (locationIsConstant && visitIsConstant && m_Visit >= m_MapLocation.value.NumVisits)
            {
                Debug.LogError($"{nameof(UpdatePersistedSuspicion)} trying to update non-existent visit.", this);
                return false;
            }

            return true;
        }
    }
}
