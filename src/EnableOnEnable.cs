/*
 * Each time this component is enabled, it enables every listed component; it never disables them.
 */
using UnityEngine;

public class EnableOnEnable : MonoBehaviour
{
    [SerializeField]
    private MonoBehaviour[] toEnable;

    void OnEnable()
    {
        foreach (var component in toEnable)
        {
            component.enabled = true;
        }
    }
}
