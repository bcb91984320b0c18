/*
 * Stores 1 under KEY in PlayerPrefs each time the object is enabled, marking the demo montage as
 * shown.
 */
using UnityEngine;

public class SetDemoMontageFlag : MonoBehaviour
{
    public const string KEY = "HasShownDemoMontage";

    void OnEnable()
    {
        PlayerPrefs.SetInt(KEY, 1);
    }
}
