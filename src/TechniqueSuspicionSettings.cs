/*
 * Holds easy, normal and hard variants of a technique's suspicion time and suspicion event
 * multiplier. Both properties pick the variant that matches the current value of m_DifficultyVar
 * on each read, and fall back to the normal variant for any other setting. Techniques receive
 * these settings through TechniqueId.Load.
 */
using UnityEngine;

[CreateAssetMenu(
    fileName = "Technique Suspicion Settings",
    menuName =  "Technique Suspicion Settings",
    order = 0
)]
public class TechniqueSuspicionSettings : ScriptableObject
{
    [Space]
    [SerializeField] private DifficultySettingVar m_DifficultyVar;
    public FloatRef SuspicionTime
    {
        get
        {
            // The difficulty is read on every access, so a change of difficulty takes effect
            // without reloading the asset.
            switch (m_DifficultyVar.value)
            {
                case DifficultySetting.Easy:
                    return suspicionTimeEasy;
                case DifficultySetting.Normal:
                    return suspicionTime;
                case DifficultySetting.Hard:
                    return suspicionTimeHard;
                default:
                    return suspicionTime;
            }
        }
    }

    public FloatRef SuspicionEventMultiplier
    {
        get
        {
            switch (m_DifficultyVar.value)
            {
                case DifficultySetting.Easy:
                    return suspicionEventMultiplierEasy;
                case DifficultySetting.Normal:
                    return suspicionEventMultiplier;
                case DifficultySetting.Hard:
                    return suspicionEventMultiplierHard;
                default:
                    return suspicionEventMultiplier;
            }
        }
    }

    public FloatRef suspicionTimeEasy;
    [Tooltip("How many seconds of playing the technique will cause an empty bar to fill completely. Zero will never fill.")]
    [Space]
    public FloatRef suspicionTime;
    [Space]
    public FloatRef suspicionTimeHard;

    [Space]
    public SuspicionContext suspicionContext;

    /// <summary>
    /// Each multiplier defaults to a constant 1, within the 0 to 5 range set by its attribute.
    /// </summary>
    [FloatRef.Range(0f, 5f)]
    public FloatRef suspicionEventMultiplierEasy = new FloatRef {_constant = 1f};
    [FloatRef.Range(0f, 5f)]
    public FloatRef suspicionEventMultiplier = new FloatRef {_constant = 1f};
    [FloatRef.Range(0f, 5f)]
    public FloatRef suspicionEventMultiplierHard = new FloatRef {_constant = 1f};
}
