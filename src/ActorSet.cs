/*
 * Runtime set asset that holds Actor instances and is created through the asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Actor Set", menuName = "Runtime Sets/Actors")]
public class ActorSet : RuntimeSet<Actor>
{
}
