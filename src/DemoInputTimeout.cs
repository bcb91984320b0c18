/*
 * Declares settings for a demo idle timeout: 120 seconds by default, a 10 second warning and a
 * restart message whose {0} takes the seconds left. It also has fields for the last input time and
 * the warning and reset states.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DemoInputTimeout : MonoBehaviour
{
    [SerializeField]
    private GameObject m_MessageContainer;

    [SerializeField]
    private TMP_Text m_MessageLabel;

    [SerializeField]
    private int m_TimeoutInSeconds = 120;

    [SerializeField]
    private int m_WarningDurationInSeconds = 10;

    [SerializeField]
    private string m_MessageFormat = "Restarting in {0} seconds...";

    private float m_LastInputTime;
    private bool m_IsWarningShown;
    private bool m_IsReset;
}
