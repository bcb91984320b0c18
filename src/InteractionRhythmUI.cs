using UnityEngine;
using System.Collections;
using TMPro;
using DG.Tweening;
using UnityEngine.Serialization;

/// <summary>
/// UI for the rhythm interactions. Rhythm interactions must be press based and perform the
/// targeting from circle in to circle out. 
/// [SpriteRenderer]                [Animation/Control]
/// 1 ~> Inner Circle               ~> Outward motion, with goal of matching outer circle radius
/// 2 ~> Outer Circle               ~> Shrinking motion
/// </summary>
internal class InteractionRhythmUI : InteractionUI
{
    #region Variables
    /// <summary>
    /// Forces the inner circle to full alpha wherever its colour is set.
    /// </summary>
    [SerializeField] private bool cheatButton; //If you want to show the current button colour in an alternative way

    [Header("Sprite Renderers")]
    [SerializeField] private SpriteRenderer innerCircle; //the innner sprite which will shrink over time
    [SerializeField] private SpriteRenderer perfectCircle; //the perfect Circle sprite which indicates if you hit in the perfect range, can be disabled
    [SerializeField] private SpriteRenderer wellTimedCircle; //the wellTimed Circle sprite which indicates if you hit in the wellTimed range, can be disabled
    [SerializeField] private SpriteRenderer outerCircle; //the outer sprite, represting the perfect zone. 
    [SerializeField] private SpriteRenderer controllerCircle; //the outer sprite, that shows the buttons on a controller it is configured for, only used on certain interactions!

    [Header("References")]
    [SerializeField] private TimingFeedbackController feedbackLabelController;

    [Space]
    [SerializeField] private GameObject leftSwipeDots, rightSwipeDots, upSwipeDots, downSwipeDots;

    [Header("Color Settings")]
    [SerializeField] private Color innerCircleColour; //the colour of the innerCircle when idle
    [SerializeField] private Color wellTimedColour; //The colour of the innerCircle when shrinking towards the correct direction
    [SerializeField] private Color tooLateColour; //The colour of the innerCircle when the player has failed to hit the interaction in time
    [SerializeField] private Color onTimeColour; //The colour of the inner Circle when the intetraction has been preformed, but not in a wellTimedm perfectTimed or too late interval.

    [Header("Settings")]
    [FormerlySerializedAs("iconShowTime")]
    [SerializeField] private float labelShowTime; //How long the End Label and innerCircle overlay (e.g. well timed state) is visible

    [SerializeField] private bool alwaysShowInner; //If the inner circle should always be shown, or whether it should fade in.
    [SerializeField] private bool showWellTimedColourBeforeInteraction;
    [SerializeField,Range(0.0f,1.0f)] private float fadeStart; //The alpha of the innerCircle when fade in is turned off.


    [SerializeField, Range(0.0f, 1.0f)] private float outerMinScale; //the size that the outer sprite will point to
    [Space]
    [SerializeField] private float initialSwipeOffset;

    [SerializeField] private float pulseScale; //The amount to pulse scale by
    [SerializeField] private float pulseRate; //The period of the pulse


    /// <summary>
    /// Overwritten in Awake with outerMinScale, so the inspector value is never used.
    /// </summary>
    [SerializeField,HideInInspector] private float wellTimedMinScale; //the size that the outer sprite will point to;
    [SerializeField] private float wellTimedMaxScale; //the size that the outer sprite will point to;

    [Header("Rhythm Settings")]
    [SerializeField] private GameObject m_perfectArrowsObject;

    [SerializeField] private Sprite innerSprite; 
    [SerializeField] private Sprite outerSprite;

    [SerializeField] private Color innerColor;
    [SerializeField] private Color outerColor;

    [SerializeField] private Sprite originalInnerSprite;
    [SerializeField] private Sprite originalOuterSprite;

    [SerializeField] private InputUIManager.Buttons m_Button;

    private Vector3 outerInitialScale; //the initial scaled sizes of the the outer sprites
    private Vector3 innerInitialScale;
    private Interaction m_interaction; //The active interaction we are displaying UI for
    private Vector3 m_offsetDirection;
    private Tween punchTween;

    private Sprite initialInnerSprite;
    private Sprite initialOuterSprite;
    private Color initialInnerColor;
    private Color initialOuterColor;

    private bool m_usingController = false; //Whether we are using controller input for this specific UI

    private bool awoken = false; //Whether the UI prefab has been Initialised
    #endregion

    #region Callbacks
    /// <summary>
    /// Caches the prefab's starting scales, sprites and colours, which are restored when an
    /// interaction ends.
    /// </summary>
    private void Awake()
    {
        awoken = true;

        outerInitialScale = outerCircle.transform.localScale;
        innerInitialScale = innerCircle.transform.localScale;

        initialInnerSprite = innerCircle.sprite;
        initialOuterSprite = outerCircle.sprite;

        initialInnerColor = innerCircle.color;
        initialOuterColor = outerCircle.color;

        wellTimedMinScale = outerMinScale;

        if (cheatButton)
        {
            var colour = innerCircle.color;
            colour.a = 1;
            innerCircle.color = colour;
        }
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
        // Clears any pending ShowFeedback and punch tween from the previous interaction so they
        // cannot change the reused circles.
        StopAllCoroutines();
        punchTween?.Kill();

        m_interaction = interaction;

        innerCircle.sprite = cheatButton ? initialInnerSprite : innerSprite;
        // The colour is assigned more than once in this method; the assignment of
        // innerCircleColour further down is the one that stays.
        innerCircle.color = innerColor;

        if (cheatButton)
        {
            var colour = innerCircle.color;
            colour.a = 1;
            innerCircle.color = colour;
        }

        controllerCircle.enabled = m_usingController;

        // The icon comes from the serialized m_Button, not from the interaction's DesiredButton as
        // in the other prompts.
        controllerCircle.sprite = InputUIManager.GetButton(m_Button);

        outerCircle.sprite = outerSprite;
        outerCircle.color = outerColor;

        innerCircle.transform.localScale = 1f * innerInitialScale;

        //Set active
        innerCircle.enabled = true;
        outerCircle.enabled = true;

        if (perfectCircle != null && wellTimedCircle != null)
        {
            //Set the wellTimed window
            float scaleInterpolation = ((wellTimedMaxScale - wellTimedMinScale) *
                                        m_interaction.WellTimedWindow) + wellTimedMinScale;
            wellTimedCircle.transform.localScale = new Vector3(scaleInterpolation, scaleInterpolation);

            perfectCircle.enabled = true;
            wellTimedCircle.enabled = true;
        }

        if (feedbackLabelController != null)
        {
            feedbackLabelController.DisableLabels();
        }

        //Initial vars
        innerCircle.color = innerCircleColour;
        outerCircle.transform.localScale = outerInitialScale;

        if (cheatButton)
        {
            var colour = innerCircle.color;
            colour.a = 1;
            innerCircle.color = colour;
        }

        leftSwipeDots.SetActive(interaction.TypeHas(InteractionType.SwipedLeft));
        rightSwipeDots.SetActive(interaction.TypeHas(InteractionType.SwipedRight));
        upSwipeDots.SetActive(interaction.TypeHas(InteractionType.SwipedUp));
        downSwipeDots.SetActive(interaction.TypeHas(InteractionType.SwipedDown));

        //Used to calculate the initial offset of the outer 'interaction completion' circle.
        m_offsetDirection = Vector3.zero;
        // Each swipe direction offsets the outer circle the opposite way, so it travels in along
        // the swipe. Opposite flags cancel out to zero.
        m_offsetDirection += interaction.TypeHas(InteractionType.SwipedLeft) ? (Vector3.right) : Vector3.zero;
        m_offsetDirection += interaction.TypeHas(InteractionType.SwipedRight) ? (Vector3.left) : Vector3.zero;

        m_offsetDirection += interaction.TypeHas(InteractionType.SwipedUp) ? (Vector3.down) : Vector3.zero;
        m_offsetDirection += interaction.TypeHas(InteractionType.SwipedDown) ? (Vector3.up) : Vector3.zero;

        if (includePulse)
            StartCoroutine(Pulse());
    }

    /// <summary>
    /// Called when an interaction is deactivated
    /// </summary>
    public override void Deactivated()
    {
        // Deactivated may run on an inactive object before Awake, and the cached initial values
        // are needed below.
        if (!awoken)
        {
            Awake();
        }

        leftSwipeDots.SetActive(false);
        rightSwipeDots.SetActive(false);
        upSwipeDots.SetActive(false);
        downSwipeDots.SetActive(false);

        // A satisfied interaction keeps its circles for the feedback sequence; otherwise
        // everything is restored and hidden at once.
        if (m_interaction != null && m_interaction.hasInteractionBeenSatisfied)
        {
            StartCoroutine(ShowFeedback());
        }
        else
        {

            innerCircle.sprite = initialInnerSprite;
            innerCircle.color = initialInnerColor;

            outerCircle.sprite = originalOuterSprite;
            outerCircle.color = initialOuterColor;

            innerCircle.enabled = false;
            outerCircle.enabled = false;

            controllerCircle.enabled = false;

            if (perfectCircle != null && wellTimedCircle != null)
            {
                perfectCircle.enabled = false;
                wellTimedCircle.enabled = false;
            }

            if (feedbackLabelController != null)
            {
                feedbackLabelController.DisableLabels();
            }
        }
    }

    public override void ResetUI()
    {
        StopAllCoroutines();
        if (feedbackLabelController != null)
        {
            feedbackLabelController.DisableLabels();
        }
        innerCircle.enabled = false;
        outerCircle.enabled = false;
        controllerCircle.enabled = false;

        if (perfectCircle != null && wellTimedCircle != null)
        {
            perfectCircle.enabled = false;
            wellTimedCircle.enabled = false;
        }
    }

    /// <summary>
    /// Used to visualise what the outcome of the interaction was. The label appearence will
    /// be based on rhythm timing.
    /// [Feedback Types] ~~> {Missed, Perfect, Well Timed}
    /// </summary>
    /// <returns></returns>
    private IEnumerator ShowFeedback()
    {
        controllerCircle.enabled = false;

        // Waits one frame so the interaction's timing flags are set before they are read.
        yield return null;

        // The checks run in priority order: timed out, early, perfect, then well timed. Only the
        // first match is shown.
        if (m_interaction.hasTimedOut)
        {
            //The player has not pressed on time
            outerCircle.enabled = false;
            innerCircle.color = tooLateColour;
            //Generates the feedback to show that the player has missed 
            if (feedbackLabelController != null)
                feedbackLabelController.DisplayLabel(TimingFeedbackController.TimingType.Missed);

            innerCircle.sprite = originalInnerSprite;
            innerCircle.color = initialInnerColor;

            outerCircle.sprite = originalOuterSprite;
            outerCircle.color = initialOuterColor;
        }
        else if (m_interaction.hasInteractedEarly)
        {
            //Generates the feedback to show that the player has missed 
            if (feedbackLabelController != null)
                feedbackLabelController.DisplayLabel(TimingFeedbackController.TimingType.Missed);

            innerCircle.sprite = originalInnerSprite;
            innerCircle.color = initialInnerColor;

            outerCircle.sprite = originalOuterSprite;
            outerCircle.color = initialOuterColor;

            outerCircle.enabled = false;
        }
        else if (m_interaction.PerfectTimed)
        {
            outerCircle.enabled = false;
            innerCircle.color = wellTimedColour;

            // The punch uses half the label time. It runs on a circle that is disabled at the end
            // of this coroutine, and Activated kills it.
            punchTween = innerCircle.transform.DOPunchScale(0.75f * Vector3.one, labelShowTime * 0.5f, 6, 0.75f);

            //The player has hit inside the PerfectTimed window
            if (feedbackLabelController != null)
                feedbackLabelController.DisplayLabel(TimingFeedbackController.TimingType.Perfect);
            // The colour set above this branch is overwritten straight away, so only the punch and
            // label remain visible.
            innerCircle.sprite = originalInnerSprite;
            innerCircle.color = initialInnerColor;

            outerCircle.sprite = originalOuterSprite;
            outerCircle.color = initialOuterColor;
        }
        else if (m_interaction.WellTimed)
        {
            outerCircle.enabled = false;
            innerCircle.color = onTimeColour;

            //The player has hit inside the WellTimed window, but not the PerfectTimed window
            if (feedbackLabelController != null)
            {
                feedbackLabelController.DisplayLabel(TimingFeedbackController.TimingType.OnTime);
            }

            innerCircle.sprite = originalInnerSprite;
            innerCircle.color = initialInnerColor;

            outerCircle.sprite = originalOuterSprite;
            outerCircle.color = initialOuterColor;
        }

        yield return new WaitForSeconds(labelShowTime);

        //Set active
        innerCircle.enabled = false;

        innerCircle.color = innerCircleColour;

        if (cheatButton)
        {
            var colour = innerCircle.color;
            colour.a = 1;
            innerCircle.color = colour;
        }

        if (perfectCircle != null && wellTimedCircle != null)
        {
            perfectCircle.enabled = false;
            wellTimedCircle.enabled = false;
        }
    }

    ///<summary>
    ///Change the sprites to change to transparent and fade out the text bubble and arrow sprite.
    ///</summary>
    void ChangeToTransparent()
    {
        m_perfectArrowsObject.GetComponent<SpriteRenderer>().DOFade(endValue: 0.0f, duration: labelShowTime / 2);
    }

    /// <summary>
    /// Updates the normalised timer in the UI
    /// </summary>
    /// <param name="normalizedTime">Timer value, scaled [0, 1]</param>
    public override void TimerUpdate(float normalizedTime)
    {

        Transform outerCircleTransform = outerCircle.transform;
        // At time 0 the outer circle is at its initial scale and full swipe offset; at time 1 it
        // reaches outerMinScale centred on the inner circle.
        outerCircleTransform.localScale = Vector3.Lerp(outerInitialScale, outerMinScale * Vector3.one, normalizedTime);
        outerCircleTransform.localPosition = innerCircle.transform.localPosition + ((1-normalizedTime) *
                                             initialSwipeOffset * m_offsetDirection);
        
        // Colour changes only after normalizedTime passes fadeStart. For example, fadeStart 0.5
        // and time 0.75 give 0.5.
        float interpolation = Mathf.InverseLerp(fadeStart, 1, normalizedTime);
        var initialColour = (alwaysShowInner && !cheatButton) ? innerCircleColour : cheatButton ? Util.NewAlpha(innerCircleColour, 1) : Util.NewAlpha(innerCircleColour, 0);
        var targetColour = showWellTimedColourBeforeInteraction ? wellTimedColour : cheatButton ? Util.NewAlpha(innerCircleColour, 1) : innerCircleColour;
        innerCircle.color = Color.Lerp(initialColour, targetColour, interpolation);
    }

    /// <summary>
    /// Updates the position if there is UI for the interaction
    /// </summary>
    /// <param name="position">The new world space position of the UI</param>
    public override void PositionUpdate(Vector3 position)
    {
    }

    public override void InteractionSchemeUpdate()
    {
        m_usingController = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;

        if (m_interaction == null)
            return;

        // Touch uses the cheat or rhythm sprite. Note that Activated writes the controller icon to
        // controllerCircle, not to the inner sprite.
        innerCircle.sprite = m_usingController ? InputUIManager.GetButton(m_interaction.DesiredButton)
            : cheatButton ? initialInnerSprite : innerSprite;

    }
    #endregion
    
    #region Pulse Functions
    /// <summary>
    /// Used to resolve the pulsing towards the targeted sprite outline
    /// </summary>
    /// <returns></returns>
    private IEnumerator Pulse()
    {
        //Get the pulse function using initial member var

        float startTime = Time.time;

        while (true)
        {
            //Use member variables to give some control in inspector for pulse rate/speed
            Vector3 pulse = pulseScale * Mathf.Sin(pulseRate * (Time.time - startTime)) * Vector3.one;
            // Overrides TimerUpdate's scale and position each frame while running. Without
            // Activated(includePulse), this never starts.
            outerCircle.transform.localScale = outerMinScale * Vector3.one + pulse;

            // The offset swings to both sides of the inner circle, up to initialSwipeOffset along
            // the swipe direction.
            Vector3 offsetPosition = innerCircle.transform.localPosition + m_offsetDirection * (initialSwipeOffset * Mathf.Sin(pulseRate * (Time.time - startTime)));
            outerCircle.transform.localPosition = offsetPosition;
            yield return null;     
        }
    }
    #endregion
}
