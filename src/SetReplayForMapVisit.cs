/*
 * In Awake, marks the configured location and visit as a replay in MapManager's state, which
 * SetMapVisitManager reads into its replay flag.
 */
using UnityEngine;

public class SetReplayForMapVisit : MonoBehaviour
{
    [SerializeField]
    private MapLocationRef location;

    [SerializeField]
    private IntRef visitId;

    private void Awake()
    {
        MapManager.Instance.State.SetReplay((MapLocation)location, (int)visitId, true);
    }
}
