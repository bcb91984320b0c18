/*
 * Turns the audio container on when enabled only if Settings.HasCompleted is true, otherwise turns
 * it off.
 */
using UnityEngine;

public class CreditsAudioEnabler : MonoBehaviour {
    [Header("Settings")]
    [SerializeField]
    private GameObject m_AudioContainer;

    protected void OnEnable() {
        m_AudioContainer.Ref()?.SetActive(Settings.HasCompleted);
    }
}
