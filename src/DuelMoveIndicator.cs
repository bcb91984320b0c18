/*
 * Drives a duel prompt icon. SetArea picks the gamepad and keyboard sprites for an attack area and
 * records whether it is highlighted, and Show or Hide then fade, rotate and tint the icon
 * together. Show reads the highlight flag when it is called, so SetArea must come first for a
 * highlight to appear. The component listens to InputManager.Instance and switches which of the
 * two icons is active whenever that event notifies it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DuelMoveIndicator : MonoBehaviour, IGameEventListener
{
    [SerializeField]
    private CanvasGroup m_CanvasGroup;

    [SerializeField]
    private Transform m_HighlightTransform;

    [SerializeField]
    private Graphic m_HighlightGraphic;

    [SerializeField]
    private float m_HighlightAngle = 10.0f;

    [SerializeField]
    private Color m_HighlightColour = Color.red;

    [SerializeField]
    private Image m_GamepadIcon;

    [SerializeField]
    private Image m_MouseIcon;

    /// <summary>
    /// Set by SetArea and read only by Show; Hide ignores it and always returns to no tilt and
    /// white.
    /// </summary>
    private bool m_IsHighlight;
    /// <summary>
    /// The running show or hide sequence; Show and Hide each kill it first, so two sequences never
    /// animate the same properties at once.
    /// </summary>
    private Sequence m_Tween;

    protected void Start()
    {
        // Starts hidden with no tween, so the first Show fades in from alpha 0.
        Hide(true);

        SyncInputScheme();
        // Syncing before registering makes the icon correct at once, and the listener keeps it
        // correct on later scheme changes.
        InputManager.Instance.RegisterListener(this);
    }

    public void SetArea(DuelAct.Areas area, bool isHighlight)
    {
        m_IsHighlight = isHighlight;

        // An area outside the three cases leaves both sprites as they were.
        switch(area)
        {
            case DuelAct.Areas.High:
                {
                    SetSprite(m_GamepadIcon, InputUIManager.NorthButton);
                    SetSprite(m_MouseIcon, InputUIManager.UpArrowKey);
                    break;
                }

            case DuelAct.Areas.Medium:
                {
                    SetSprite(m_GamepadIcon, InputUIManager.EastButton);
                    SetSprite(m_MouseIcon, InputUIManager.RightArrowKey);
                    break;
                }

            case DuelAct.Areas.Low:
                {
                    SetSprite(m_GamepadIcon, InputUIManager.SouthButton);
                    SetSprite(m_MouseIcon, InputUIManager.DownArrowKey);
                    break;
                }
        }
    }

    public void Show(bool immediate = false)
    {
        m_Tween?.Kill();
        m_Tween = null;

        // With the defaults, a highlighted Show tilts the highlight transform to 10 degrees about
        // Z and tints it red; otherwise it goes to 0 degrees and white.
        float angle = m_IsHighlight ? m_HighlightAngle : 0.0f;
        Color colour = m_IsHighlight ? m_HighlightColour : Color.white;

        if (immediate)
        {
            SetAlpha(m_CanvasGroup, 1.0f);
            SetRotation(m_HighlightTransform, angle);
            SetColour(m_HighlightGraphic, colour);
        }
        else
        {
            // All three tweens are inserted at time 0, so they run in parallel over the same 0.3
            // seconds rather than one after another.
            m_Tween = DOTween.Sequence();
            m_Tween.Insert(0.0f, ObjectExtensions.Ref(m_CanvasGroup)?.DOFade(1.0f, 0.3f));
            m_Tween.Insert(0.0f, ObjectExtensions.Ref(m_HighlightTransform)?.DOLocalRotate(new Vector3(0.0f, 0.0f, angle), 0.3f));
            m_Tween.Insert(0.0f, ObjectExtensions.Ref(m_HighlightGraphic)?.DOBlendableColor(colour, 0.3f));
        }
    }

    public void Hide(bool immediate = false)
    {
        m_Tween?.Kill();
        m_Tween = null;

        if (immediate)
        {
            SetAlpha(m_CanvasGroup, 0.0f);
            SetRotation(m_HighlightTransform, 0.0f);
            SetColour(m_HighlightGraphic, Color.white);
        }
        else
        {
            m_Tween = DOTween.Sequence();
            m_Tween.Insert(0.0f, ObjectExtensions.Ref(m_CanvasGroup)?.DOFade(0.0f, 0.3f));
            m_Tween.Insert(0.0f, ObjectExtensions.Ref(m_HighlightTransform)?.DOLocalRotate(new Vector3(0.0f, 0.0f, 0.0f), 0.3f));
            m_Tween.Insert(0.0f, ObjectExtensions.Ref(m_HighlightGraphic)?.DOBlendableColor(Color.white, 0.3f));
        }
    }

    public void OnEventRaised(GameEvent raisedEvent)
    {
        // Any raised event other than the InputManager instance itself is ignored.
        if (raisedEvent == InputManager.Instance)
            SyncInputScheme();
    }

    private void SyncInputScheme()
    {
        // Every scheme other than Gamepad shows the keyboard and mouse icon.
        if (InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad)
        {
            ObjectExtensions.Ref(m_GamepadIcon)?.gameObject.SetActive(true);
            ObjectExtensions.Ref(m_MouseIcon)?.gameObject.SetActive(false);
        }
        else
        {
            ObjectExtensions.Ref(m_GamepadIcon)?.gameObject.SetActive(false);
            ObjectExtensions.Ref(m_MouseIcon)?.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// These helpers skip any unassigned reference, so the immediate paths work with partly
    /// configured objects.
    /// </summary>
    private static void SetSprite(Image image, Sprite sprite)
    {
        if (image != null)
            image.sprite = sprite;
    }

    private static void SetAlpha(CanvasGroup cg, float alpha)
    {
        if (cg != null)
            cg.alpha = alpha;
    }

    private static void SetRotation(Transform transform, float angle)
    {
        if (transform != null)
            transform.localRotation = Quaternion.Euler(0.0f, 0.0f, angle);
    }

    private static void SetColour(Graphic graphic, Color colour)
    {
        if (graphic != null)
            graphic.color = colour;
    }
}
