/*
 * Flips pairs of UI rects around the Y axis in a loop driven by unscaled time, so the loop keeps
 * turning while the game is paused. Each pair turns during its own window of a shared 0-to-1
 * cycle.
 */
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

public class LoadingSpinner : MonoBehaviour
{
    [SerializeField] private SpinningItem[] m_Items;
    [SerializeField] private float m_Speed = 1;

    protected void Update()
    {
        if (m_Items != null)
        {
            float t = Mathf.PingPong(Time.unscaledTime * m_Speed, 1);

            foreach (var item in m_Items)
            {
                // For example, a window of 0.2–0.6 at t=0.4 gives s=0.5, which is a 90° turn.
                float s = Mathf.InverseLerp(item.m_T0, item.m_T1, t);
                float a = Mathf.SmoothStep(0, 1, s) * 180;

                item.m_Front.localRotation = Quaternion.Euler(0, a, 0);
                item.m_Back.localRotation = Quaternion.Euler(0, a + 180, 0);
            }
        }
    }

    [System.Serializable]
    private struct SpinningItem
    {
        public RectTransform m_Front;
        public RectTransform m_Back;

        [Range(0, 1)]
        public float m_T0;

        [Range(0, 1)]
        public float m_T1;
    }
}
