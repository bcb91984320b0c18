/*
 * Value type for one visit's outcome counters, arrest flag and suspicion; Total sums only the five
 * counters.
 */
using System;
using UnityEngine;

[Serializable]
public struct MapVisitState
{
    public int Won;
    public int Lost;
    public int Caught;
    public int Left;
    public int Died;
    public bool Arrested;
    public float PersistedSuspicion;

    public int Total => Won + Lost + Caught + Left + Died;
}
