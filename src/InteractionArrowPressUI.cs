using UnityEngine;
using DG.Tweening;
using System.Collections;

/// <summary>
/// Arrow prompt that bobs between two heights. For touch it also brightens and enlarges while the
/// pointer is over the interaction's collider.
/// </summary>
internal class InteractionArrowPressUI : InteractionUI
{
    #region Variables
    [SerializeField] private GameObject m_parentObject; // The parent GameOBject of the Arrow UI element
    [SerializeField] private SpriteRenderer m_innerCircle; // The inner Circle sprite showing the controller button
    [SerializeField] private SpriteRenderer m_arrow; // The actual Arrow sprite
    
    //DOTween doesn't worth nice with static values, hence we kill it whenever we enable/disable the UI thing. That's what the IEnumerators are for
    //It fails when only enabling/disabling the visual without reloading a new activated or deactivated in between so the coroutine object stays active,
    //since that's the only time assigning these variables matters. I tried making a separate function to kill the coroutine objects, but this isn't worth the effort for this case


    [Space]
    [SerializeField] private bool m_rejectObstructedHovers;

    //---MOVEMENT VALUES---
    [Space] //
    [SerializeField] private float m_upperValue; // First values for Arrow moving between two states
    [SerializeField] private float m_lowerValue; // Second values for Arrow moving between two states
    [SerializeField] private float m_moveSpeed; // DOTween movement between two states

    //---CONTROLLER VALUES---
    private bool m_usingController = false; // Whether the UI prefab is using controller icons

    //---INTERACTION---
    private Interaction m_interaction;

    /// <summary>
    /// A shared one-slot buffer, so only the nearest ray hit is checked, with no allocation per
    /// frame.
    /// </summary>
    private static readonly RaycastHit2D[] RaycastResults = new RaycastHit2D[1];

    //---Coroutine References---
    private IEnumerator m_moveRoutine;
    private IEnumerator m_hoverRoutine;

    private Collider2D m_collider;

    /// <summary>
    /// Optional override; when null, HoverDetection falls back to the interaction's own collider.
    /// </summary>
    public Collider2D Collider
    {
        set
        {
            m_collider = value;
        }
    }
    #endregion

    #region Callbacks
    private void OnEnable()
    {
        m_usingController = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
    }

    #endregion

    #region Interaction UI Overrides
    /// <summary>
    /// Called when an interaction is deactivated
    /// </summary>
    public override void Deactivated()
    {
        // Stopping coroutines leaves any running DOTween tweens alive; Pulse and the hover checks
        // kill them again on the next use.
        StopAllCoroutines();
        m_moveRoutine = null;
        m_hoverRoutine = null;

        m_innerCircle.enabled = false;
        m_arrow.enabled = false;

    }

    /// <summary>
    /// Called when an interaction is activated
    /// </summary>
    /// <param name="interaction">The interaction that has been activated</param>
    public override void Activated(Interaction interaction, bool includePulse = false)
    {
        //---General---
        Vector3 localPosition = m_parentObject.GetComponent<Transform>().localPosition;
        // Starts at the lower height; the first Pulse step then moves it toward the upper one.
        localPosition.y = m_lowerValue;
        m_parentObject.GetComponent<Transform>().localPosition = localPosition;

        m_arrow.enabled = true;
        // Touch starts the arrow at 0.4 alpha so the hover fade has room to reach full opacity;
        // gamepad shows it fully opaque.
        if (!m_usingController)
        {
            Color color = m_arrow.color;
            color.a = 0.4f;
            m_arrow.color = color;
        }

        if (m_usingController)
        {
            Color color = m_arrow.color;
            color.a = 1.0f;
            m_arrow.color = color;

            m_innerCircle.enabled = true;

            Sprite controllerButton = InputUIManager.GetButton(interaction.DesiredButton);
            m_innerCircle.sprite = controllerButton;
        }

        //---Setting Interaction Reference---
        m_interaction = interaction;

        if (m_moveRoutine == null)
        {
            m_moveRoutine = Pulse();
            StartCoroutine(m_moveRoutine);
        }

        // Hover tracking is only started for touch; if the scheme later switches, this coroutine
        // keeps running until Deactivated.
        if (m_hoverRoutine == null && !m_usingController)
        {
            m_hoverRoutine = HoverDetection();
            StartCoroutine(m_hoverRoutine);
        }
    }

    public override void InteractionSchemeUpdate()
    {
        m_usingController = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;

        // Skips the update unless an interaction is currently active, so a stale reference leaves
        // the icon untouched.
        if (m_interaction == null || !m_interaction.isActive)
            return;

        m_innerCircle.enabled = m_usingController;

        if (m_usingController)
        {
            Sprite controllerButton = InputUIManager.GetButton(m_interaction.DesiredButton);
            m_innerCircle.sprite = controllerButton;
        }
    }
    #endregion

    #region Pulse Functions
    private IEnumerator Pulse()
    {
        bool bottom = false;
        // Kills leftover move tweens from an earlier activation so two tweens never fight over the
        // Y position.
        m_parentObject.GetComponent<Transform>().DOKill();

        while (true)
        {
            m_parentObject.GetComponent<Transform>().DOLocalMoveY(bottom ? m_lowerValue : m_upperValue, m_moveSpeed);
            bottom = !bottom;
            // Waiting the tween duration lets each move finish before the direction flips; a zero
            // m_moveSpeed would flip every frame.
            yield return new WaitForSeconds(m_moveSpeed);
        }
    }

    private IEnumerator HoverDetection()
    {
        bool enlarged = false;

        while (true)
        {
            // Read every frame, so setting Collider while running takes effect right away.
            Collider2D collider = m_collider != null ? m_collider : m_interaction.InteractionCollider;

            bool isHovered;
            // The raycast mode counts a hover only when this collider is the nearest hit, so
            // objects in front block it. The overlap mode ignores anything in between.
            if (m_rejectObstructedHovers)
            {
                isHovered = Physics2D.GetRayIntersectionNonAlloc(Camera.main.ScreenPointToRay(m_interaction.InputPosition),
                    RaycastResults) > 0 && RaycastResults[0].collider == collider;
            } else
            {
                Vector2 position = Camera.main.ScreenToWorldPoint(m_interaction.InputPosition);
                isHovered = collider != null && collider.OverlapPoint(position);
            }            

            //Enlarges the UI Arrow scale on Hover and Fades it in
            if (isHovered && !enlarged)
            {
                // Killing first stops a half-finished opposite fade or scale from overriding the
                // new one.
                m_arrow.DOKill();
                m_arrow.GetComponent<Transform>().DOKill();
                enlarged = true;
                m_arrow.DOFade(1.0f, 0.25f);
                m_arrow.GetComponent<Transform>().DOScale(Vector3.one * 1.2f, 0.25f);
            }

            //Fades out and shrinks the UI Arrow scale on NonHover
            else if (!isHovered & enlarged)
            {
                m_arrow.DOKill();
                m_arrow.GetComponent<Transform>().DOKill();
                enlarged = false;
                m_arrow.DOFade(0.4f, 0.25f);
                m_arrow.GetComponent<Transform>().DOScale(Vector3.one, 0.25f);
            }

            yield return null;
        }
    }

    #endregion
}
