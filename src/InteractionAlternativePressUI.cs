using UnityEngine;
using System.Collections;

/// <summary>
/// Prompt for a press interaction with a pulsing inner and outer circle, where the inner circle is
/// replaced by the gamepad button icon while the gamepad scheme is active.
/// </summary>
internal class InteractionAlternativePressUI : InteractionUI
{
    #region Variables
    [SerializeField] private SpriteRenderer innerCircle; //the innner sprite which will shrink over time
    [SerializeField] private SpriteRenderer controllerInnerCircle;
    [SerializeField] private SpriteRenderer outerCircle; //the outer sprite, represting the perfect zone.

    [SerializeField] private float outerMinScale; //the size that the outer sprite will point to
    [SerializeField] private float pulseScale; //The amount to pulse scale by
    [SerializeField] private float pulseRate; //The period of the pulse
    private Vector3 innerInitialScale, outerInitialScale; //the initial scaled sizes of the the outer sprites

    private bool m_usingController = false; //Whether we are using controller input for this specific UI
    private bool m_initialized = false; //Whether the UI prefab has been Initialised
    private Interaction m_interaction; //The active interaction we are displaying UI for
    private IEnumerator m_pulseRoutine; //The pulse coroutine
    #endregion

    #region Callbacks
    private void Start()
    {
        innerInitialScale = innerCircle.transform.localScale;
        outerInitialScale = outerCircle.transform.localScale;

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
        // Activated can be called before Start has run, so the initial scales are captured here
        // too, otherwise they would still be zero and the circles would collapse.
        if (!m_initialized)
        {
            innerInitialScale = innerCircle.transform.localScale;
            outerInitialScale = outerCircle.transform.localScale;
        }

        //Set active
        innerCircle.enabled = !m_usingController;
        controllerInnerCircle.enabled = m_usingController;
        outerCircle.enabled = true;

        //Set initial member vars
        m_interaction = interaction;

        //Reset transforms to base scale, and position (idk why the positions need to be explicitly reset but they do)
        var controllerCircleTransform = innerCircle.transform;
        var outerCircleTransform = outerCircle.transform;

        outerCircleTransform.localPosition = Vector3.zero;
        controllerCircleTransform.localPosition = Vector3.zero;

        outerCircleTransform.localScale = outerInitialScale;
        controllerCircleTransform.localScale = innerInitialScale;

        //Set controller sprite
        controllerInnerCircle.sprite = InputUIManager.GetButton(interaction.DesiredButton);

        // The reference is only cleared in Deactivated, so repeated activations reuse the running
        // pulse instead of stacking a second one.
        if (m_pulseRoutine == null)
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

        // Runs until StopAllCoroutines in Deactivated; nothing else ends it.
        while (true)
        {
            //Use member variables to give some control in inspector for pulse rate/speed
            Vector3 pulse = pulseScale * Mathf.Sin(pulseRate * (Time.time - startTime)) * Vector3.one;
            innerCircle.transform.localScale = innerInitialScale + pulse;
            // The outer circle pulses around outerMinScale rather than around its initial scale,
            // so it snaps to that size as soon as the pulse starts.
            outerCircle.transform.localScale = outerMinScale * Vector3.one + pulse;

            yield return null;
        }
    }

    /// <summary>
    /// Called when an interaction is deactivated
    /// </summary>
    public override void Deactivated()
    {
        StopAllCoroutines();
        m_pulseRoutine = null;
        m_interaction = null;
        innerCircle.enabled = false;
        controllerInnerCircle.enabled = false;
        outerCircle.enabled = false;
    }

    /// <summary>
    /// Called when the input scheme changes. It swaps which inner sprite is visible and resets the
    /// transforms without restarting the pulse.
    /// </summary>
    public override void InteractionSchemeUpdate()
    {
        m_usingController = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;

        // With no interaction yet, only the flag is updated, and the next Activated applies it.
        if (m_interaction == null)
            return;

        innerCircle.enabled = !m_usingController;
        controllerInnerCircle.enabled = m_usingController;

        var controllerCircleTransform = innerCircle.transform;
        var outerCircleTransform = outerCircle.transform;

        outerCircleTransform.localPosition = Vector3.zero;
        controllerCircleTransform.localPosition = Vector3.zero;

        outerCircleTransform.localScale = outerInitialScale;
        controllerCircleTransform.localScale = innerInitialScale;

        controllerInnerCircle.sprite = InputUIManager.GetButton(m_interaction.DesiredButton);
    }
    #endregion
}
