/*
 * Holds one location's per-visit counters in a dictionary keyed by visit ID. Each Record method
 * reads the stored struct, changes the copy and writes it back, because MapVisitState is a value
 * type.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapLocationState
{
    private MapLocation m_Location;
    /// <summary>
    /// Entries are added only by SetVisitState, so reading an unseen visit leaves the dictionary
    /// unchanged.
    /// </summary>
    private Dictionary<int, MapVisitState> m_Visits = new Dictionary<int, MapVisitState>();

    public MapLocationState(MapLocation location)
    {
        m_Location = location;
    }

    public MapLocation Location => m_Location;

    public MapVisitState GetVisitState(int visitID)
    {
        m_Visits.TryGetValue(visitID, out var state); // New visits return default state which is all 0
        return state;
    }

    public void SetVisitState(int visitID, MapVisitState state)
    {
        m_Visits[visitID] = state;
    }

    public void RecordWin(int visitID)
    {
        // The local is a copy; the increment is stored only by the SetVisitState call after it.
        var state = GetVisitState(visitID);
        state.Won++;
        SetVisitState(visitID, state);
    }

    public void RecordLoss(int visitID)
    {
        var state = GetVisitState(visitID);
        state.Lost++;
        SetVisitState(visitID, state);
    }

    public void RecordCaught(int visitID)
    {
        var state = GetVisitState(visitID);
        state.Caught++;
        SetVisitState(visitID, state);
    }

    public void RecordLeft(int visitID)
    {
        var state = GetVisitState(visitID);
        state.Left++;
        SetVisitState(visitID, state);
    }
}
