using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas))]
public class CanvasAspectRatioLimiter : MonoBehaviour
{
    private Canvas m_Canvas;

    private Vector2Int m_ScreenResolution;
    private bool m_IsDirty;

    protected void Awake()
    {
        m_Canvas = GetComponent<Canvas>();
    }

    protected void Start()
    {
        // apply the first time
        m_IsDirty = true;
    }

    protected void OnEnable()
    {
        // just in case awake / start isn't called
        m_IsDirty = true;
    }

    protected void Update()
    {
        // don't apply limiter on mobile
        if (Application.isMobilePlatform)
        {
            return;
        }

        // if we changed screen resolutions or we're forced to apply
        if (m_IsDirty || m_ScreenResolution.x != Screen.width || m_ScreenResolution.y != Screen.height)
        {
            m_IsDirty = false;
            // Clearing the flag before applying means a resize mid-frame is caught next Update by
            // the resolution comparison rather than the flag.
            Apply();
        }
    }

    private void Apply()
    {
        // don't apply limiter in the editor, since the limiter doesn't work as well with different screen resolutions
        if (!Application.isPlaying)
        {
            return;
        }

        // Stored before the ratio checks so Update stops re-applying until the screen size changes
        // again.
        m_ScreenResolution = new Vector2Int(Screen.width, Screen.height);

        // work out our current aspect ratio
        var currentAspectRatio = (float) Screen.width / Screen.height;

        // 16:9
        if (currentAspectRatio > 1.7777778f)
        {
            ForceToAspectRatio(16f / 9f, true);
        }
        // 4:3
        else if (currentAspectRatio < 1.3333334f)
        {
            ForceToAspectRatio(4f / 3f, false);
        }
        // otherwise, adjust to the matching aspect ratio (no clamping needed)
        else
        {
            AdjustToAspectRatio(currentAspectRatio);
        }
    }

    private void AdjustToAspectRatio(float ratio)
    {
        // Only adjusts an existing fitter; in-range ratios never add one, so a canvas that was
        // never clamped is left as it is.
        var fitter = m_Canvas.GetComponent<AspectRatioFitter>();
        if (fitter != null)
        {
            fitter.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
            fitter.aspectRatio = ratio;
        }
    }

    private void ForceToAspectRatio(float ratio, bool tooWide)
    {
        var fitter = m_Canvas.GetComponent<AspectRatioFitter>();
        if (fitter == null)
        {
            fitter = m_Canvas.gameObject.AddComponent<AspectRatioFitter>();
        }

        // Too wide keeps full height and derives width; too tall keeps full width and derives
        // height.
        fitter.aspectMode = tooWide
            ? AspectRatioFitter.AspectMode.HeightControlsWidth
            // force to aspect ratio
            : AspectRatioFitter.AspectMode.WidthControlsHeight;
        fitter.aspectRatio = ratio;

        // if the fitter is changing the aspect ratio, need a rect mask to match the fit
        if (m_Canvas.GetComponent<RectMask2D>() == null)
        {
            // Added once and never removed, so clipping stays on after the screen returns to an
            // in-range ratio.
            var rcMask = m_Canvas.gameObject.AddComponent<RectMask2D>();
            rcMask.padding = new Vector4(-1f, -1f, -1f, -1f);
        }
    }
}
