/*
 * Shows one of three timing labels and hides them all after m_disableTime seconds. Each new
 * display hides the current label and cancels the pending hide first.
 */
using System.Collections;
using UnityEngine;

public class TimingFeedbackController : MonoBehaviour
{
    [Header("References")]
    [SerializeField] GameObject m_perfectLabel = default;
    [SerializeField] GameObject m_onTimeLabel = default;
    [SerializeField] GameObject m_missedLabel = default;
    [Header("Settings")]
    [SerializeField] private float m_disableTime = default;
    public enum TimingType { Perfect, OnTime, Missed };

    public void DisplayLabel(TimingType type)
    {
        DisableLabels();
        switch (type)
        {
            case TimingType.Perfect:
                m_perfectLabel.SetActive(true);
                break;
            case TimingType.OnTime:
                m_onTimeLabel.SetActive(true);
                break;
            case TimingType.Missed:
                m_missedLabel.SetActive(true);
                break;
            default:
                break;
        }
        // The hide timer restarts on every call, so the newest label always gets the full display
        // time.
        StartCoroutine(WaitDisable());
    }

    /// <summary>
    /// StopAllCoroutines cancels every coroutine on this component, not only the pending hide. An
    /// unknown type just hides everything.
    /// </summary>
    public void DisableLabels()
    {
        //prevent overlapping
        StopAllCoroutines();
        m_perfectLabel.SetActive(false);
        m_onTimeLabel.SetActive(false);
        m_missedLabel.SetActive(false);
    }

    IEnumerator WaitDisable()
    {
        // This only hides the labels. Calling DisplayLabel again before it runs replaces this
        // timer rather than stacking another.
        yield return new WaitForSeconds(m_disableTime);
        m_perfectLabel.SetActive(false);
        m_onTimeLabel.SetActive(false);
        m_missedLabel.SetActive(false);
    }
}
