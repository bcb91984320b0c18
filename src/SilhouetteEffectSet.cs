/*
 * Runtime set asset of SilhouetteEffect objects, created through the asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Silhouette Effects", menuName = "Runtime Sets/Silhouette Effect")]
class SilhouetteEffectSet : RuntimeSet<SilhouetteEffect>
{
}
