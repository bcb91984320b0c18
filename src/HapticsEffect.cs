using UnityEngine;

/// <summary>
/// One rumble of the gamepad: the speeds of its low and high frequency motors, for a duration.
/// </summary>
[CreateAssetMenu(menuName = "Audio/Haptics Effect")]
public class HapticsEffect : ScriptableObject
{
    [Range(0, 1)] public float lowFrequency;
    [Range(0, 1)] public float highFrequency;
    public float duration;

    public void Play()
    {
        HapticsManager.Instance.Play(this);
    }
}
