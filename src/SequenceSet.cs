/*
 * Runtime set asset of Sequence objects, created through the asset menu.
 */
using DirectorSystem;
using UnityEngine;

[CreateAssetMenu(menuName = "Runtime Sets/Sequences")]
public class SequenceSet : RuntimeSet<Sequence>
{
}
