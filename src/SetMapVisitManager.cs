/*
 * Singleton asset, loaded from Resources, that updates shared variable assets when a map visit is
 * entered. It sets the current location and visit, remembers the last ordinary location along with
 * the money held then, and counts repeated entries into the same visit's main scene. It then
 * derives the revisit count and the replay flag from MapManager's state. Loading a snapshot
 * updates only the current location and visit.
 */
using System;
using UnityEngine;

[CreateAssetMenu]
public class SetMapVisitManager : ScriptableObject
{
    private const string PATH = "Set Map Visit Manager";

    public BoolVar replay;
    public BoolVar revisit;
    public IntVar revisitCount;
    public MapLocationVar currentLocation;
    public IntVar currentVisit;
    public MapLocationVar lastLocation;
    public IntVar lastVisit;
    public IntVar currentMoney;
    public IntVar lastMoney;

    [Space]
    public MapLocationVar lastStreakLocation;
    public IntVar lastStreakVisit;
    public IntVar mainSceneAttemptStreak;

    [Space]
    public MapLocation prisonLocation;
    public MapLocation limboLocation;
    public MapLocation freeplay1Location;
    public MapLocation freeplay2Location;

    private static SetMapVisitManager ms_instance;

    public static SetMapVisitManager Instance
    {
        get
        {
            if (ms_instance == null)
                ms_instance = Resources.Load<SetMapVisitManager>(PATH);
            return ms_instance;
        }
    }

    public void SetMapVisit(MapLocation location, int visitID)
    {
        currentLocation.value = location;
        currentVisit.value = visitID;

        if (Save.SaveManager.Instance.IsLoadingSnapshot)
            return;

        if (!Save.SaveManager.Instance.IsLoading)
        {
            // Prison, limbo and the two freeplay locations leave the streak untouched.
            if (location != prisonLocation && location != limboLocation && location != freeplay1Location && location != freeplay2Location)
            {
                // A different location or visit restarts the count. For example, entering one
                // visit's main scene three times in a row gives 3, and moving to another visit
                // resets it to 0 before that visit is checked.
                if (!(lastStreakLocation.value == location && lastStreakVisit.value == visitID))
                    mainSceneAttemptStreak.value = 0;

                string activeScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
                string mainScene = ObjectExtensions.Ref(location)?.GetMainScene(visitID);
                // A null main scene never compares equal to the active scene name, so it does not
                // add to the streak.
                if (string.Compare(activeScene, mainScene, StringComparison.OrdinalIgnoreCase) == 0)
                    mainSceneAttemptStreak.value += 1;

                lastStreakLocation.value = location;
                lastStreakVisit.value = visitID;
            }
        }
        else
        {
            // Loading a normal save always resets the streak.
            mainSceneAttemptStreak.value = 0;
        }

        // Prison and limbo are never stored as the last location, so lastLocation keeps the place
        // entered before them.
        if (location != prisonLocation && location != limboLocation)
        {
            lastLocation.value = location;
            lastVisit.value = visitID;
            lastMoney.value = currentMoney.value;
        }

        MapState mapState = ObjectExtensions.Ref(MapManager.Instance)?.State;
        if (mapState == null)
            return;

        int forcedRevisit = MapManager.Instance.State.ForceRevisit ? 1 : 0;
        MapVisitState visitState = mapState.GetVisitState(location, visitID);
        // Example: Won 1, Lost 2, Caught 0, Left 0 and no forced revisit give 3, so revisit is
        // true.
        revisitCount.value = visitState.Won + visitState.Lost + visitState.Caught + visitState.Left + forcedRevisit;
        revisit.value = revisitCount.value > 0;
        replay.value = MapManager.Instance.State.GetReplay(location, visitID);

        // A replay always counts as at least one revisit.
        if (replay.value && revisitCount.value < 1)
            revisitCount.value = 1;
    }

    public void OnValidate()
    {
    }
}
