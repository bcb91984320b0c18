/*
 * Defines a data asset, used like an enum value, that gives a kind of zone its selection priority
 * and two pairs of horizontal offsets from the zone's position. One pair is for detecting player
 * interaction and the other for where approaching actors arrive.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Enum Assets/Zone Type")]
public class ZoneType : ScriptableObject {

  [Tooltip("Of all zones that an input might be interacting with, the one with the highest priority is the one that is chosen.")]
  public float priority;
  [Tooltip("The left boundary offset (from the transform position in world space) for detecting an player interaction with a zone of this type.")]
  public float left;
  [Tooltip("The right boundary offset (from the transform position in world space) for detecting an player interaction with a zone of this type.")]
  public float right;
  [Tooltip("The left boundary offset (from the transform position in world space) for actors moving toward a zone of this type.")]
  public float leftArrival;
  [Tooltip("The right boundary offset (from the transform position in world space) for actors moving toward a zone of this type.")]
  public float rightArrival;
}
