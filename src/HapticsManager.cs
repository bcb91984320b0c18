using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Plays haptics effects on the gamepad in use; a new effect replaces the one playing. Made on first use and kept across scenes.
/// </summary>
public class HapticsManager : MonoBehaviour
{
    private static HapticsManager ms_Instance;

    public static HapticsManager Instance
    {
        get
        {
            if (ms_Instance == null)
            {
                var go = new GameObject(nameof(HapticsManager));
                DontDestroyOnLoad(go);
                ms_Instance = go.AddComponent<HapticsManager>();
            }

            return ms_Instance;
        }
    }

    private Coroutine m_Playing;

    public void Play(HapticsEffect effect)
    {
        var gamepad = Gamepad.current;
        if (gamepad == null)
            return;

        if (m_Playing != null)
            StopCoroutine(m_Playing);
        m_Playing = StartCoroutine(Play_Coroutine(gamepad, effect));
    }

    private IEnumerator Play_Coroutine(Gamepad gamepad, HapticsEffect effect)
    {
        gamepad.SetMotorSpeeds(effect.lowFrequency, effect.highFrequency);
        // Real time, so a paused game still ends the rumble.
        yield return new WaitForSecondsRealtime(effect.duration);
        gamepad.ResetHaptics();
        m_Playing = null;
    }
}
