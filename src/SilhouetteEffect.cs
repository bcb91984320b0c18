using UnityEngine;

/// <summary>
/// A silhouette lit up by lightning: while enabled it is in the set that LightningController
/// drives, and its sprite's alpha follows the strike's intensity.
/// </summary>
public class SilhouetteEffect : MonoBehaviour
{
    [SerializeField] SilhouetteEffectSet set = default;
    [SerializeField] SpriteRenderer silhouette = default;

    void OnEnable()
    {
        set.Add(this);
    }

    void OnDisable()
    {
        set.Remove(this);
    }

    public void ApplyIntensity(float intensity)
    {
        silhouette.color = silhouette.color.NewAlpha(intensity);
    }
}
