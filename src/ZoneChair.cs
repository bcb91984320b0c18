using Spine.Unity;
using UnityEngine;

/// <summary>
/// A seat. The sitting actor faces the way it sets, is drawn at its sort order and wears its skin
/// (the chair's attachments) while seated.
/// </summary>
public class ZoneChair : Zone
{
    [SpineSkin] public string skin;
    public int arrivalSortOrder;
    public bool rightFacing;

    private bool m_Occupied;

    public Vector3 SeatedPosition() => transform.position;

    public void Occupy() => m_Occupied = true;
    public void Deoccupy() => m_Occupied = false;
}
