using UnityEngine;

/// <summary>
/// A way into another mini-scene. Actors start walking into it from ToDoorStart and come out of
/// it at FromDoorStart, offsets from its x position.
/// </summary>
public class ZoneDoor : Zone
{
    public GameObjectRef toMiniScene;
    public bool enterFromLeft;
    [SerializeField] private float toDoorOffset;
    [SerializeField] private float fromDoorOffset;

    public float ToDoorStart => transform.position.x + toDoorOffset;
    public float FromDoorStart => transform.position.x + fromDoorOffset;
}
