using UnityEngine;

[RequireComponent(typeof(Canvas))]
public class CanvasSafeArea : MonoBehaviour
{
    // Protected by Unity, since they must be adjusted only for safe area
    // You may also choose to adjust RectTransform that resides on self Canvas,
    // But not a Good Option.
    [SerializeField] private RectTransform[] m_ChildrenToAdjust;

    private Canvas m_Canvas;

    private Rect m_LastSafeArea;

    protected void Awake()
    {
        m_Canvas = GetComponent<Canvas>();
    }

    protected void OnEnable()
    {
        Apply();
    }

    protected void Update()
    {
        // Polled every frame because the safe area can change with rotation without any event
        // here.
        if (m_LastSafeArea != Screen.safeArea)
        {
            Apply();
        }
    }

    private void Apply()
    {
        // Recorded before the editor check so Update does not call Apply every frame in the
        // editor.
        m_LastSafeArea = Screen.safeArea;

        // don't apply safe area in the editor, since the safe area doesn't work as well with different screen resolutions
        if (!Application.isPlaying)
        {
            return;
        }

        if (m_ChildrenToAdjust == null)
        {
            return;
        }

        // Screen position will be original resolution(Portrait / Landscape)
        var anchorMin = m_LastSafeArea.position;
        // The safe area is in pixels; dividing by the canvas pixel rect turns it into 0..1
        // anchors. For example a 2436-wide canvas with a safe area starting at x=132 gives
        // anchorMin.x of about 0.054.
        var anchorMax = m_LastSafeArea.position + m_LastSafeArea.size;
        var pixelRect = m_Canvas.pixelRect;

        // Convert to canvas space
        anchorMin.x /= pixelRect.width;
        anchorMin.y /= pixelRect.height;
        anchorMax.x /= pixelRect.width;
        anchorMax.y /= pixelRect.height;

        // please check anchors before modify.
        anchorMin.x = Mathf.Max(0, anchorMin.x);
        anchorMin.y = Mathf.Max(0, anchorMin.y);
        anchorMax.x = Mathf.Min(1, anchorMax.x);
        anchorMax.y = Mathf.Min(1, anchorMax.y);

        foreach (var t in m_ChildrenToAdjust)
        {
            if (t == null)
            {
                continue;
            }

            // Overwrites whatever anchors the child had, so layouts on these transforms must be
            // built relative to their anchors.
            t.anchorMin = anchorMin;
            t.anchorMax = anchorMax;
        }
    }
}
