/*
 * Singleton asset, loaded from Resources, that picks the ScreenSize class for the current screen's
 * diagonal in inches. The result is cached and recomputed only when the width, height or dpi
 * changes. OnValidate keeps the list sorted in ascending order, which Current relies on.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "Screen Size Manager", menuName = "Screen Sizes/Screen Size Manager", order = 0)]
public class ScreenSizeManager : ScriptableObject
{
    private const string PATH = "Screen Size Manager";

    [SerializeField]
    private List<ScreenSize> m_ScreenSizes;

    private static ScreenSizeManager ms_Instance;

    private ScreenSize m_Current;
    private int m_Width;
    private int m_Height;
    private float m_Dpi;

    protected void OnValidate()
    {
        if (m_ScreenSizes.Count == 0)
            return;

        // Pairs with a null entry are treated as equal and left in place, so the sort does not
        // fail on unassigned slots.
        m_ScreenSizes.Sort((s1, s2) =>
        {
            if (s1 == null || s2 == null)
                return 0;
            return s1.MinScreenSize.CompareTo(s2.MinScreenSize);
        });
    }

    public static ScreenSizeManager Instance
    {
        get
        {
            if (ms_Instance == null)
                ms_Instance = Resources.Load<ScreenSizeManager>(PATH);
            return ms_Instance;
        }
    }

    public ScreenSize Current
    {
        get
        {
            if (m_Current == null || m_Width != Screen.width || m_Height != Screen.height || !Mathf.Approximately(m_Dpi, Screen.dpi))
            {
                m_Width = Screen.width;
                m_Height = Screen.height;
                m_Dpi = Screen.dpi;

                // Example: 1920x1080 at 96 dpi gives 20 x 11.25 inches, about 22.9 inches
                // diagonal. If Screen.dpi reports 0, the float division gives infinity and the
                // largest threshold applies.
                float widthInches = m_Width / m_Dpi;
                float heightInches = m_Height / m_Dpi;
                float screenInches = Mathf.Sqrt(widthInches * widthInches + heightInches * heightInches);

                // In the ascending list, the last threshold not above the diagonal is the largest
                // one that fits. The result is null if the screen is smaller than every threshold.
                m_Current = m_ScreenSizes.LastOrDefault(s => screenInches >= s.MinScreenSize);

                if (m_Current != null)
                    Debug.Log(string.Format("[ScreenSizeManager] Screen size ({0}x{1}) at {2} dpi is {3:F1} inches. Using {4} settings.", m_Width, m_Height, m_Dpi, screenInches, m_Current.name), this);
                else
                    Debug.LogError(string.Format("[ScreenSizeManager] Unable to determine screen size: ({0}x{1}) at {2} dpi.", m_Width, m_Height, m_Dpi), this);
            }
            return m_Current;
        }
    }
}
