/*
 * Publishes the whole seconds left in a countdown to a shared integer variable, checking once per
 * frame and writing only when the rounded-up value changes. Starting a new countdown stops the old
 * one, and disabling the component resets the value to 0.
 */
using System.Collections;
using UnityEngine;

public class CountdownController : MonoBehaviour{
    [SerializeField] private IntVar countdown;

    private Coroutine m_coroutine;

    private void OnDisable() {
        if (m_coroutine != null) {
            StopCoroutine(m_coroutine);
            m_coroutine = null;
        }

        countdown.value = 0;
    }

    public Coroutine StartCountdown(float duration) {
        if (m_coroutine != null) StopCoroutine(m_coroutine);
        m_coroutine = StartCoroutine(Countdown(duration));
        return m_coroutine;
    }

    private IEnumerator Countdown(float duration) {
        float start = Time.time;
        float endTime = start + duration;
        while (Time.time < endTime) {
            // Rounds up, so 2.3 s left shows 3, and the value drops to 0 only when time runs out.
            int roundedUp = Mathf.CeilToInt(endTime - Time.time);
            if (countdown.value != roundedUp) {
                countdown.value = roundedUp;
            }
            yield return null;
        }
        m_coroutine = null;
        countdown.value = 0;
    }

}
