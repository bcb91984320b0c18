/*
 * Records outcomes per location and per visit as MapVisitState counters, with a separate set of
 * replay flags keyed by location and visit. Record methods copy the stored struct, change one
 * field, write it back and raise Changed. Win, loss and caught records also set the replay flag,
 * and a win calls the journal unlock. The last location and visit are not kept here but go through
 * MapManager's variable assets. ForceRevisit lives in a static field shared by every instance, and
 * the obsolete flag-style results are derived on demand from the counters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MapState
{
    public event Action Changed = delegate { };

    /// <summary>
    /// A location appears only after its first write; readers treat a missing entry as an all-zero
    /// state.
    /// </summary>
    private Dictionary<MapLocation, MapLocationState> m_Locations = new Dictionary<MapLocation, MapLocationState>();
    /// <summary>
    /// Kept apart from m_Locations so ResetVisits can clear outcomes while replay flags survive.
    /// </summary>
    private Dictionary<(MapLocation location, int visitID), bool> m_IsReplay = new Dictionary<(MapLocation, int), bool>();
    /// <summary>
    /// Static, so a new MapState created by a reset still sees a value set on an earlier one.
    /// </summary>
    private static bool ms_ForceRevisit = false;

    public MapLocation LastLocation => MapManager.Instance.LastLocation;
    public int LastVisit => MapManager.Instance.LastVisit;

    public bool ForceRevisit
    {
        get
        {
            return ms_ForceRevisit;
        }

        set
        {
            ms_ForceRevisit = value;
        }
    }

    public void SetLastLocation(MapLocation location, int visitID)
    {
        MapManager.Instance.SetLastLocation(location, visitID);
    }

    [Obsolete("Use MapVisitState where possible. MapVisitResult is only supported for backwards compatibility.")]
    public MapVisitResult GetVisitResult(MapLocation location, int visitID)
    {
        MapLocationState locationState = GetLocationState(location);
        MapVisitState state = locationState?.GetVisitState(visitID) ?? new MapVisitState();
        MapVisitResult result = MapVisitResult.None;
        if (state.Won > 0)
        {
            result |= MapVisitResult.Won;
        }

        if (state.Lost > 0)
        {
            result |= MapVisitResult.Lost;
        }

        if (state.Caught > 0)
        {
            result |= MapVisitResult.Caught;
        }

        if (state.Left > 0)
        {
            result |= MapVisitResult.Left;
        }

        return result;
    }

    /// <summary>
    /// Returns a copy; changing it has no effect until it is passed to SetVisitState.
    /// </summary>
    public MapVisitState GetVisitState(MapLocation location, int visitID)
    {
        return GetLocationState(location)?.GetVisitState(visitID) ?? new MapVisitState();
    }

    public bool HasVisited(MapLocation location)
    {
        MapLocationState locationState = GetLocationState(location);
        for (int i = 0; i < location.NumVisits; i++)
        {
            // With no location state the nullable comparison is false, so an unseen location
            // reports not visited.
            MapVisitState? state = locationState?.GetVisitState(i);
            if (state?.Total > 0)
            {
                return true;
            }
        }

        return false;
    }

    public bool IsUnlocked(MapLocation location)
    {
        return location != null && location.IsUnlocked(0);
    }

    /// <summary>
    /// A location is new when visit 0 is unlocked and has no recorded outcome of any kind (Total is
    /// 0).
    /// </summary>
    public bool IsNew(MapLocation location)
    {
        if (location == null)
        {
            return false;
        }

        MapVisitState visitState = GetVisitState(location, 0);
        bool hasVisited = visitState.Total > 0;

        return location.IsUnlocked(0) && !hasVisited;
    }

    /// <summary>
    /// Judged by the last visit only: the location is completed when that visit's recorded result
    /// matches its UnavailableIf flags. A location with no visits is never completed.
    /// </summary>
    public bool IsCompleted(MapLocation location)
    {
        if (location == null)
        {
            return false;
        }

        int visitID = location.NumVisits - 1;
        if (visitID < 0)
        {
            return false;
        }

        MapVisitResult result = GetVisitResult(location, visitID);
        return location.IsUnavailable(visitID, result);
    }

    /// <summary>
    /// Uses the highest unlocked visit instead; a location with nothing unlocked reports false.
    /// </summary>
    public bool IsUnavailable(MapLocation location)
    {
        if (location == null)
        {
            return false;
        }

        int visitID = location.NextVisitIndex;
        if (visitID < 0)
        {
            return false;
        }

        MapVisitResult result = GetVisitResult(location, visitID);
        return location.IsUnavailable(visitID, result);
    }

    public void ResetVisits()
    {
        m_Locations.Clear();
    }

    public void SetVisitState(MapLocation location, int visitID, MapVisitState state)
    {
        // Creates the location entry if needed and raises Changed; the Record methods below raise
        // Changed once more after calling this.
        GetOrCreateLocationState(location).SetVisitState(visitID, state);
        Changed();
    }

    // A player just won a visit, set the states
    public void RecordVisitWin(MapLocation location, int visitID)
    {
        // A null location is ignored, so no counter, replay flag or journal unlock is touched.
        // Otherwise both MapManager.Instance and the journal manager must be available when a win
        // is recorded.
        if (location == null)
        {
            return;
        }

        MapVisitState state = GetVisitState(location, visitID);
        state.Won++;
        SetVisitState(location, visitID, state);

        // Replay only when won
        MapManager.Instance.State.SetReplay(location, visitID, true);

        // Journal unlocks when won the visit
        Journal.JournalManager.Instance.State.UnlockByVisit(location, visitID);

        Changed();
    }

    public void RecordVisitLoss(MapLocation location, int visitID)
    {
        if (location == null)
        {
            return;
        }

        MapVisitState state = GetVisitState(location, visitID);
        state.Lost++;
        SetVisitState(location, visitID, state);

        // Replay only when original outcome was a loss (consistency)
        MapManager.Instance.State.SetReplay(location, visitID, true);

        Changed();
    }

    public void RecordVisitCaught(MapLocation location, int visitID)
    {
        if (location == null)
        {
            return;
        }

        MapVisitState state = GetVisitState(location, visitID);
        state.Caught++;
        SetVisitState(location, visitID, state);

        // Replay only when original outcome was a loss (consistency)
        MapManager.Instance.State.SetReplay(location, visitID, true);

        Changed();
    }

    public void RecordVisitLeft(MapLocation location, int visitID)
    {
        if (location == null)
        {
            return;
        }

        MapVisitState state = GetVisitState(location, visitID);
        state.Left++;
        SetVisitState(location, visitID, state);

        Changed();
    }

    public void RecordVisitDeath(MapLocation location, int visitID)
    {
        if (location == null)
        {
            return;
        }

        MapVisitState state = GetVisitState(location, visitID);
        state.Died++;
        SetVisitState(location, visitID, state);

        Changed();
    }

    public void RecordVisitArrested(MapLocation location, int visitID)
    {
        if (location == null)
        {
            return;
        }

        MapVisitState state = GetVisitState(location, visitID);
        // Arrested is a flag, not a counter, so repeated calls leave it true.
        state.Arrested = true;
        SetVisitState(location, visitID, state);

        Changed();
    }

    public void UpdateVisitPersistedSuspicion(MapLocation location, int visitID, float suspicion)
    {
        if (location == null)
        {
            return;
        }

        MapVisitState state = GetVisitState(location, visitID);
        // Clamp01 keeps the stored value in 0..1; for example, 1.4 is stored as 1 and -0.2 as 0.
        state.PersistedSuspicion = Mathf.Clamp01(suspicion);
        SetVisitState(location, visitID, state);

        Changed();
    }

    [Obsolete]
    public void RecordVisitResult(MapLocation location, int visitID, MapVisitResult result)
    {
        if (location == null)
        {
            return;
        }

        // Each of Won, Caught and Lost in the flags adds one to its own counter through
        // MapLocationState, so Won|Lost increments both. Only those three flags are counted, and
        // only they set the replay flag.
        MapLocationState locationState = GetOrCreateLocationState(location);
        if (result.HasFlag(MapVisitResult.Won))
        {
            locationState.RecordWin(visitID);
        }

        if (result.HasFlag(MapVisitResult.Caught))
        {
            locationState.RecordCaught(visitID);
        }

        if (result.HasFlag(MapVisitResult.Lost))
        {
            locationState.RecordLoss(visitID);
        }

        if (result.HasFlag(MapVisitResult.Won) ||
            result.HasFlag(MapVisitResult.Caught) ||
            result.HasFlag(MapVisitResult.Lost))
        {
            MapManager.Instance.State.SetReplay(location, visitID, true);
        }

        Changed();
    }

    public void SetReplay(MapLocation location, int visitID, bool isReplay)
    {
        m_IsReplay[(location, visitID)] = isReplay;
    }

    public bool GetReplay(MapLocation location, int visitID)
    {
        // A pair that was never written reads as not a replay.
        if (m_IsReplay.TryGetValue((location, visitID), out bool isReplay))
        {
            return isReplay;
        }

        return false;
    }

    private MapLocationState GetLocationState(MapLocation location)
    {
        // A null location returns null without touching the dictionary, which does not accept a
        // null key.
        if (location != null && m_Locations.TryGetValue(location, out MapLocationState state))
        {
            return state;
        }

        return null;
    }

    private MapLocationState GetOrCreateLocationState(MapLocation location)
    {
        MapLocationState locationState = GetLocationState(location);
        if (locationState == null)
        {
            locationState = new MapLocationState(location);
            m_Locations[location] = locationState;
        }

        return locationState;
    }
}
