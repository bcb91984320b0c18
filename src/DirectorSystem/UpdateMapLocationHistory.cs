/*
 * Records one result (win, loss, caught, left, arrested or death) for a given visit of a map
 * location in the map manager's state, then stops. Validate rejects a constant negative visit, a
 * constant null location, a constant visit index at or past that location's NumVisits, and a None
 * result.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace DirectorSystem
{
    [CreateDirectionMenu("Map/Update Location History")]
    public class UpdateMapLocationHistory : Direction
    {
        /// <summary>
        /// Although the enum is declared as flags, Start matches only single values. A combination
        /// such as Won|Lost hits no case and records nothing.
        /// </summary>
        [Flags]
        private enum Results
        {
            None = 0,
            Won = 1 << 0,
            Lost = 1 << 1,
            Caught = 1 << 2,
            Left = 1 << 3,
            Arrested = 1 << 4,
            Died = 1 << 5,
        }

        /// <summary>
        /// FormerlySerializedAs keeps data saved under the old field names for this field and the
        /// next.
        /// </summary>
        [FormerlySerializedAs("mapLocation")]
        [SerializeField] MapLocationRef m_MapLocation;
        [FormerlySerializedAs("visit")]
        [SerializeField] IntRef m_Visit;
        [SerializeField] Results m_Results;

        public override void Start()
        {
            // When state is null, each ?. call below records nothing and the direction still
            // stops.
            var state = MapManager.Instance.Ref()?.State;

            switch (m_Results)
            {
                case Results.Won:
                    state?.RecordVisitWin(m_MapLocation, m_Visit);
                    break;
                case Results.Lost:
                    state?.RecordVisitLoss(m_MapLocation, m_Visit);
                    break;
                case Results.Caught:
                    state?.RecordVisitCaught(m_MapLocation, m_Visit);
                    break;
                case Results.Left:
                    state?.RecordVisitLeft(m_MapLocation, m_Visit);
                    break;
                case Results.Arrested:
                    state?.RecordVisitArrested(m_MapLocation, m_Visit);
                    break;
                case Results.Died:
                    // A death is recorded only when the location reference has a value; the other
                    // results pass the reference on without checking it.
                    if (m_MapLocation.value != null) state?.RecordVisitDeath(m_MapLocation, m_Visit);
                    break;
            }

            Stop();
        }

        public override bool Validate()
        {
            if (!base.Validate()) return false;

            // Only references in constant mode are checked here; visit and location values from
            // other modes are left unchecked.
            bool visitIsConstant = m_Visit._mode == RefMode.Constant;
            bool locationIsConstant = m_MapLocation._mode == RefMode.Constant;
            if (visitIsConstant && m_Visit < 0)
            {
                Debug.LogError("UpdateLocationHistory trying to update non-existent visit.", this);
                return false;
            }

            if (locationIsConstant && m_MapLocation.value == null)
            {
                Debug.LogError("UpdateLocationHistory has null location2.", this);
                return false;
            }

            // Visits are indexed from zero, so with NumVisits 3 a visit of 3 or more is rejected.
            // This runs after the null check, so the location value exists here.
            if (locationIsConstant && visitIsConstant && m_Visit >= m_MapLocation.value.NumVisits)
            {
                Debug.LogError("UpdateLocationHistory trying to update non-existent visit.", this);
                return false;
            }

            // None would leave the history unchanged, so it fails validation.
            if (m_Results == Results.None)
            {
                Debug.LogError("UpdateLocationHistory making no change to history", this);
                return false;
            }

            return true;
        }
    }
}
