/*
 * Creates a fade overlay from a Resources prefab the first time Instance is read. Initialise makes
 * its image opaque black, and Fade fades that image out over the given duration and then destroys
 * the overlay.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RebornWakeUpFade : MonoBehaviour
{
    private const string PREFAB_PATH = "RebornWakeUpFade";

    static RebornWakeUpFade m_instance = null;

    public static RebornWakeUpFade Instance
    {
        get
        {
            if (m_instance == null)
            {
                var prefab = Resources.Load<GameObject>(PREFAB_PATH);
                // Returns null without caching when the prefab is missing, so the next access
                // tries to load it again.
                if (prefab == null) return null;
                m_instance = Instantiate(prefab).GetComponent<RebornWakeUpFade>();
            }

            return m_instance;
        }
    }

    [SerializeField] Image m_image;

    public void Initialise()
    {
        m_image.color = Color.black.NewAlpha(1);
    }

    public void Fade(float duration)
    {
        // Once the object is destroyed, m_instance compares equal to null under Unity's object
        // equality, so the next Instance access builds a fresh overlay.
        m_image.DOFade(0f, duration).OnComplete(DestroySelf);
    }

    void DestroySelf() => Destroy(gameObject);
}
