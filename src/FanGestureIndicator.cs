/*
 * Shows a suit icon and a counter icon that follow the public fields iconIndex and countAmount,
 * which other code sets and Update reads every frame. Nothing is refreshed while DisableIndicators
 * has hidden the UI or while the black-screen flag is true.
 */
using UnityEngine;
using UnityEngine.UI;

public class FanGestureIndicator : MonoBehaviour
{
    [SerializeField]
    private GameObject m_indicatorBackground;
    [SerializeField]
    private Image indicatorBase;
    [SerializeField]
    private Sprite[] suitIcons;
    [SerializeField]
    private GameObject m_counterObject;
    [Space]
    [SerializeField]
    private Image m_counterImg;
    [SerializeField]
    private Sprite[] m_counterIcons;

    [SerializeField]
    private BoolVar m_isBlackSreen;

    public int iconIndex;
    public int countAmount;

    private bool m_hideUI = false;
    public bool DisplayCount;

    private int lastIndex = -1;
    private int m_lastIndex = -1;

    /// <summary>
    /// Resets the indexes and, unless the screen is black, shows the background with the suit icon
    /// hidden.
    /// </summary>
    public void IndicatorSetup()
    {
        m_hideUI = false;
        DisplayCount = true; 
        iconIndex = 0;
        countAmount = 0;

        if (!m_isBlackSreen.value)
        {
            m_indicatorBackground.SetActive(true);
            indicatorBase.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // While hidden, the objects stay as DisableIndicators left them.
        if(m_hideUI == true)
        {
            return;
        }

        if(m_isBlackSreen.value == true)
        {
            return;
        }

        // Index 0 means no suit; index 1 shows suitIcons[0].
        if (iconIndex > 0)
        {
            indicatorBase.gameObject.SetActive(true);
            indicatorBase.sprite = suitIcons[iconIndex-1];
        }
        else
        {
            indicatorBase.gameObject.SetActive(false);
        }

        if(countAmount > 0)
        {
            //Show counter image and set it to appriate index
            m_counterObject.SetActive(DisplayCount);
            // The count is clamped to the last icon: a count of 5 with 3 icons shows
            // m_counterIcons[2].
            m_counterImg.sprite = m_counterIcons[Mathf.Clamp(countAmount-1, 0, m_counterIcons.Length - 1)];
            return;
        }

        m_counterObject.SetActive(false);
    }

    public void DisableIndicators(bool value)
    {
        m_hideUI = value;

        m_indicatorBackground.SetActive(!value);
        indicatorBase.gameObject.SetActive(!value);
        m_counterObject.SetActive(!value);
    }

    public void SetIconIndex(int index)
    {
        iconIndex = index;
    }

    public void IncrementCounter(int counter)
    {
        // Assigns the given count directly rather than adding to it.
        countAmount = counter;
    }
}
