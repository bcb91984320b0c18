/*
 * Makes the target LayoutElement count in layout only while this component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class LayoutParticipationProxy : MonoBehaviour
{
    [SerializeField] LayoutElement target = default;

    void OnEnable()
    {
        target.ignoreLayout = false;
    }

    void OnDisable()
    {
        target.ignoreLayout = true;
    }
}
