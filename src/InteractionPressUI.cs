using UnityEngine;
using System.Collections;
using DG.Tweening;

/// <summary>
/// Press prompt. On touch it pulses and grows while hovered. On gamepad it shows a half-size static
/// button icon in the inner circle.
/// </summary>
internal class InteractionPressUI : InteractionUI
{
    #region Variables
    [SerializeField] private SpriteRenderer innerCircle; //the innner sprite which will shrink over time
    [SerializeField] private SpriteRenderer outerCircle; //the outer sprite, represting the perfect zone.

    [SerializeField] private float outerMinScale; //the size that the outer sprite will point to
    [SerializeField] private float pulseScale; //The amount to pulse scale by
    [SerializeField] private float pulseRate; //The period of the pulse
    private Vector3 baseInnerScale, innerInitialScale, outerInitialScale; //the initial scaled sizes of the the outer sprites

    private bool m_usingController; //Whether we are using controller input for this specific UI

    private Sprite initialInnerSprite;
    private bool m_initialized = false; //Whether the UI prefab has been Initialised
    private Interaction m_interaction; //The active interaction we are displaying UI for
    private IEnumerator m_pulseRoutine; //The pulse coroutine
    #endregion

    #region Callbacks
    private void Start()
    {
        if (m_initialized)
            return;

        innerInitialScale = innerCircle.transform.localScale;
        outerInitialScale = outerCircle.transform.localScale;
        initialInnerSprite = innerCircle.sprite;

        baseInnerScale = innerInitialScale;

        m_initialized = true;
    }

    private void OnEnable()
    {
        m_usingController = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
    }
    #endregion

    #region Interaction UI Overrides
    /// <summary>
    /// Called when an interaction is activated
    /// </summary>
    /// <param name="interaction">The interaction that has been activated</param>
    public override void Activated(Interaction interaction, bool includePulse = false)
    {
        // Stops any pulse from the previous activation before the scales are reset, so the old
        // pulse cannot overwrite them.
        StopAllCoroutines();

        // Covers activation before Start, so the initial scales and sprite are not left at their
        // default values.
        if (!m_initialized)
        {
            innerInitialScale = innerCircle.transform.localScale;
            outerInitialScale = outerCircle.transform.localScale;
            initialInnerSprite = innerCircle.sprite;

            baseInnerScale = innerInitialScale;
            m_initialized = true;
        }

        innerCircle.transform.DOKill();
        // Kills any hover grow tween before the scale is written; this value is replaced a few
        // lines below.
        innerCircle.transform.localScale = Vector3.one;
        innerCircle.enabled = true;
        // The outer circle is only enabled for touch; on gamepad it keeps whatever enabled state
        // it had.
        if (!m_usingController)
        {
           outerCircle.enabled = true;
        }
        

        //Set initial member vars
        m_interaction = interaction;

        //Reset transforms to base scale, and position (idk why the positions need to be explicitly reset but they do)
        var controllerCircleTransform = innerCircle.transform;
        var outerCircleTransform = outerCircle.transform;

        outerCircleTransform.localPosition = Vector3.zero;
        controllerCircleTransform.localPosition = Vector3.zero;

        outerCircleTransform.localScale = outerInitialScale;
        // baseInnerScale is the centre the pulse oscillates around, for example an initial scale
        // of 1 gives 0.5 on gamepad and 1 on touch.
        controllerCircleTransform.localScale = baseInnerScale = (m_usingController ? 0.5f : 1f) * innerInitialScale;
        innerCircle.sprite = (m_usingController ? InputUIManager.GetButton(interaction.DesiredButton) : initialInnerSprite);

        if (!m_usingController)
        {
            m_pulseRoutine = PressPulseCoroutine();
            StartCoroutine(m_pulseRoutine);
        }
    }

    ///<summary>
    ///Pulse the sprites to help grab the players attention.
    ///</summary>
    private IEnumerator PressPulseCoroutine()
    {
        //Get the pulse function using initial member var

        float startTime = Time.time;

        while (true)
        {
            // While the pointer overlaps the interaction, the inner circle grows toward 2.5x
            // instead of pulsing. A new DOScale tween is started every frame it stays hovered.
            if (m_interaction != null && m_interaction.Overlaps(Camera.main.ScreenToWorldPoint(m_interaction.InputPosition)) && !m_usingController)
            {
                innerCircle.transform.DOScale(2.5f * Vector3.one, 0.25f);
                    
            }
            else
            {
                //Use member variables to give some control in inspector for pulse rate/speed


                Vector3 pulse = pulseScale * Mathf.Sin(pulseRate * (Time.time - startTime)) * Vector3.one;
                // Leaving hover snaps the scale straight back onto the pulse, with no tween back.
                innerCircle.transform.localScale = baseInnerScale + pulse;
                outerCircle.transform.localScale = outerMinScale * Vector3.one + pulse;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Called when an interaction is deactivated
    /// </summary>
    public override void Deactivated()
    {
        StopAllCoroutines();
        outerCircle.enabled = false;
        innerCircle.enabled = false;
    }

    public override void InteractionSchemeUpdate()
    {
        m_usingController = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;

        if (m_interaction == null)
            return;

        // Switching to gamepad stops the pulse so the icon stays at its static half size.
        if (m_usingController && m_pulseRoutine != null)
        {
            StopCoroutine(m_pulseRoutine);
            m_pulseRoutine = null;
        }

        var controllerCircleTransform = innerCircle.transform;
        var outerCircleTransform = outerCircle.transform;

        outerCircleTransform.localPosition = Vector3.zero;
        controllerCircleTransform.localPosition = Vector3.zero;

        outerCircleTransform.localScale = outerInitialScale;
        controllerCircleTransform.localScale = baseInnerScale = (m_usingController ? 0.5f : 1f) * innerInitialScale;
        innerCircle.sprite = (m_usingController ? InputUIManager.GetButton(m_interaction.DesiredButton) : initialInnerSprite);

        // Switching back to touch restarts the pulse from phase zero.
        if (!m_usingController)
        {
            m_pulseRoutine = PressPulseCoroutine();
            StartCoroutine(m_pulseRoutine);
        }
    }
    #endregion
}
