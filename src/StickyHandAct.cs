/*
 * Runs the sticky-hand card steal. The player picks one card from a fanned Spine hand, the hand is
 * rotated so that card sits on top, and a timed slider tap decides whether the top card is stolen
 * cleanly, clumsily or not at all. Run resets the UI and the hand skin, then starts either
 * PreviewStickyHand or CardSelection, and CardSelection hands off to RhythmTap. Input callbacks
 * registered in _OnEnable only set flags and a stored vector, and the coroutines poll those flags
 * every frame. Run sets m_cards, m_handCardCount and the composite Spine skin before any coroutine
 * reads them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Fentafen.Audio;
using Spine.Unity;
using Spine;
using Random = UnityEngine.Random;
using Image = UnityEngine.UI.Image;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

public class StickyHandAct : Technique
{
    #region Fields
    /// <summary>
    /// Settings asset read for animation name tables, the phase controller and shared variables.
    /// The InspectorButton attribute exposes DebugRun from the inspector.
    /// </summary>
    [SerializeField, InspectorButton(nameof(DebugRun))] private StickyHandSettings m_settings;

    [Header("Skeletons")]
    [SerializeField] private SkeletonAnimation m_handSkeleton = null;

    [Header("Interactions")]
    [SerializeField] private Interaction[] m_interaction = null;

    [Header("Rhythm - Settings")]
    [SerializeField] private Slider m_sliderObject = null;
    [SerializeField] private Image m_sliderPointer = null;
    /// <summary>
    /// Highlight over the slider that marks the perfect window. RhythmTap resizes it on every run
    /// through its left and right offsets.
    /// </summary>
    [SerializeField] private RectTransform m_correctSpaceTransform = null;
    [SerializeField] private GameObject m_showHintUI = null;
    [SerializeField] private SimpleCardUI m_hintUI = null;

    [Header("Other Settings/References")]
    [SerializeField] private bool m_preview = false;

    /// <summary>
    /// Tutorial mode skips the choice and rearrange phase waits and ends early on a face-card pick.
    /// After the tap it emits the correct or messTiming phases.
    /// </summary>
    [SerializeField] private bool m_tutorialMode = false;
    /// <summary>
    /// Versailles mode shows a derived mask constraint on the card UI and passes the real
    /// constraint to the hint card.
    /// </summary>
    [SerializeField] private bool m_versaillesMode = false;
    [SerializeField] private bool m_displayConstraint = false;
    [Space]
    
    [SerializeField] private SingleCardUIController m_singleCardUI = null;
    [SerializeField] private CountdownController m_countdownController = null;

    [SerializeField] private CardsRef m_debugStolenCards = null;
    [SerializeField] private CardsVar m_debugHandCards = null;
    /// <summary>
    /// Total hand size that DebugRun builds: one Ace plus this value minus one further deck cards.
    /// </summary>
    [SerializeField] private int m_debugStartGameCardAmout = 0;

    [Header("Controller Specific")]
    [SerializeField] private Interaction[] m_selectionArrow = null;
    [SerializeField] private GameObject m_pressUIInteraction = null;
    [SerializeField] private GameObject m_controllerHelpUI = null;

    [Header("LIMBO Variation Setting")]
    [SerializeField] private bool m_limboVersion = false;

    [Header("Sfx")]
    [SerializeField] private SoundEffect m_countdownSfx;

    // States & Values
    private bool m_controllerInputDevice = false;

    /// <summary>
    /// The live hand passed to Run. CardSelection rotates it in place, and RhythmTap takes the top
    /// card from it.
    /// </summary>
    private Cards m_cards = null;
    /// <summary>
    /// Destination list that receives the stolen top card.
    /// </summary>
    private Cards m_stolenCards = null;
    private Card m_limboAceCard = null;
    private CardConstraint m_constraint;
    /// <summary>
    /// Hand size captured in Run. The top card is always index m_handCardCount - 1, and the
    /// animation tables are indexed by this count minus one or minus two.
    /// </summary>
    private int m_handCardCount = 0;

    // Timing
    private float m_minimalPerfectTime = 0f;
    /// <summary>
    /// Together with m_minimalPerfectTime, holds the bounds of the perfect window in normalised
    /// slider units from 0 to 1, set by RhythmTap.
    /// </summary>
    private float m_maximumPerfectTime = 0f;

    // Skins
    private Skin m_playerSkin = null;

    /// <summary>
    /// Slot and attachment pairs for the normal fan. Entry i holds card i below the top, and the
    /// last entry holds the top card. This array and m_attachmentName are read in parallel.
    /// </summary>
    private readonly string[] m_slotName = {
        "Common/cardblank0",
        "Common/cardblank1",
        "Common/cardblank2",
        "Common/cardblank3",
        "Common/cardblank4",
        "Common/cardblank5",
        "TopCard",
    };

    private readonly string[] m_attachmentName = {
        "Card 0",
        "Card 1",
        "Card 2",
        "Card 3",
        "Card 4",
        "Card 5",
        "TopCard",
    };

    /// <summary>
    /// Alternative slots used while rearranging. A card above the chosen index at position i is
    /// drawn in entry i - 1, and the last entry holds the top card. Read in parallel with
    /// m_attachmentNameAlternative.
    /// </summary>
    private readonly string[] m_slotNameAlternative = {
        "Common/cardblank1B",
        "Common/cardblank2B",
        "Common/cardblank3B",
        "Common/cardblank4B",
        "Common/cardblank5B",
        "TopCardB"
    };

    private readonly string[] m_attachmentNameAlternative = {
        "Card 1B",
        "Card 2B",
        "Card 3B",
        "Card 4B",
        "Card 5B",
        "TopCardB"
    };

    /// <summary>
    /// The input callbacks below write these fields, and CardSelection and RhythmTap poll them each
    /// frame rather than reacting to the events directly.
    /// </summary>
    private GameplayInputActions m_inputActions = null;
    private Vector2 m_inputPosition = Vector2.zero;
    private bool m_validationButtonPress = false;
    private bool m_inputPress = false;
    private bool m_dpadNorthButtonPress = false;
    private bool m_dpadSouthButtonPress = false;
    private bool m_dpadWestButtonPress = false;
    private bool m_dpadEastButtonPress = false;
    #endregion

    public override string TechniqueName => "StickyHand";

    public bool LimboVersion { get { return m_limboVersion; } set { m_limboVersion = value; } }

    public bool Preview { get { return m_preview; } set { m_preview = value; } }

    public bool TutorialMode { get { return m_tutorialMode; } set { m_tutorialMode = value; } }
    public bool VersaillesMode { get { return m_versaillesMode; } set { m_versaillesMode = value; } }

    public bool DisplayConstraint { get { return m_displayConstraint; } set { m_displayConstraint = value; } }

    /// <summary>
    /// Shortcut to the hand skeleton's animation state. Every animation this class sets runs on
    /// track 0.
    /// </summary>
    private Spine.AnimationState m_handAnimState => m_handSkeleton.AnimationState;

    #region Debug
    /// <summary>
    /// Builds a test hand from a fresh deck: the first Ace found (obtained through Take), then deck
    /// cards at indices 0 to m_debugStartGameCardAmout - 2. The hand is shuffled and run against an
    /// Ace constraint. With an amount of 5, the hand holds the Ace plus four cards; with 0 or 1, it
    /// holds only the Ace.
    /// </summary>
    private void DebugRun()
    {
        Cards cards = new Cards();

        cards.FreshDeck(true);

        CardsVar handCards = m_debugHandCards;
        // The debug variable is reused across runs, so the previous debug hand is cleared first.
        handCards.value.Clear();

        for (int i = 0; i < cards.Count; i++)
        {
            Card card = cards[i];
            if (card.value == CardValue.Ace)
            {
                handCards.value.Add(cards.Take(i));
                // Only the first Ace is taken.
                break;
            }
        }

        for (int i = 0; i < m_debugStartGameCardAmout - 1; i++)
        {
            handCards.value.Add(cards[i]);
        }

        handCards.value.Shuffle();
        Run(handCards, m_debugStolenCards, new CardConstraint(CardValue.Ace, Suit.All));
    }
    #endregion

    #region UnityAPI
    private void Awake()
    {
        // Caches the gameplay action set once, so _OnEnable and _OnDisable subscribe to and
        // unsubscribe from the same instance.
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }
    #endregion

    #region UnityInputSystemAPI

    /// <summary>
    /// The input scheme is sampled once here. It picks either the stick, D-pad and validate
    /// handlers or the mouse pointer handlers. _OnDisable reuses the stored flag, so the same
    /// handlers are removed even if the active scheme changes in between.
    /// </summary>
    protected override void _OnEnable()
    {
        m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;

        InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());
        if (m_controllerInputDevice)
        {
            m_inputActions.Pointer.PointerInteractionController.performed += OnPointerInteractionPerformed;
            m_inputActions.Pointer.ValidateBinding.started += OnValidateBindingStarted;
            m_inputActions.Pointer.ValidateBinding.canceled += OnValidateBindingCanceled;
            // Each D-pad direction sets its flag on performed and clears it on canceled, so the
            // flags mirror whether that direction is held.
            m_inputActions.DPad.Up.performed += OnDpadNorthBindingStarted;
            m_inputActions.DPad.Down.performed += OnDpadSouthBindingStarted;
            m_inputActions.DPad.Left.performed += OnDpadWestBindingStarted;
            m_inputActions.DPad.Right.performed += OnDpadEastBindingStarted;
            m_inputActions.DPad.Up.canceled += OnDpadNorthBindingCanceled;
            m_inputActions.DPad.Down.canceled += OnDpadSouthBindingCanceled;
            m_inputActions.DPad.Left.canceled += OnDpadWestBindingCanceled;
            m_inputActions.DPad.Right.canceled += OnDpadEastBindingCanceled;
        }
        else
        {
            m_inputActions.Pointer.PointerInteraction.performed += OnPointerInteractionPerformed;
            // Mouse press and release toggle m_inputPress, which RhythmTap treats as the tap.
            m_inputActions.Pointer.PointerPress.started += OnPointerPressStarted;
            m_inputActions.Pointer.PointerPress.canceled += OnPointerPressCanceled;
        }

        preventRightButtonDisplayVar.value = false;
    }

    protected override void _OnDisable()
    {
        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());
        if (m_controllerInputDevice)
        {
            m_inputActions.Pointer.PointerInteractionController.performed -= OnPointerInteractionPerformed;
            m_inputActions.Pointer.ValidateBinding.started -= OnValidateBindingStarted;
            m_inputActions.Pointer.ValidateBinding.canceled -= OnValidateBindingCanceled;
            m_inputActions.DPad.Up.performed -= OnDpadNorthBindingStarted;
            m_inputActions.DPad.Down.performed -= OnDpadSouthBindingStarted;
            m_inputActions.DPad.Left.performed -= OnDpadWestBindingStarted;
            m_inputActions.DPad.Right.performed -= OnDpadEastBindingStarted;
            m_inputActions.DPad.Up.canceled -= OnDpadNorthBindingCanceled;
            m_inputActions.DPad.Down.canceled -= OnDpadSouthBindingCanceled;
            m_inputActions.DPad.Left.canceled -= OnDpadWestBindingCanceled;
            m_inputActions.DPad.Right.canceled -= OnDpadEastBindingCanceled;
        }
        else
        {
            m_inputActions.Pointer.PointerInteraction.performed -= OnPointerInteractionPerformed;
            m_inputActions.Pointer.PointerPress.started -= OnPointerPressStarted;
            m_inputActions.Pointer.PointerPress.canceled -= OnPointerPressCanceled;
        }
    }

    /// <summary>
    /// Stores the raw Vector2. With a gamepad, CardSelection reads only its x component, as a stick
    /// direction compared against a 0.15 dead zone.
    /// </summary>
    private void OnPointerInteractionPerformed(InputAction.CallbackContext ctx)
    {
        m_inputPosition = ctx.ReadValue<Vector2>();
    }

    /// <summary>
    /// The validation and press flags are levels, not edges: they stay true while the button is
    /// held. This is why RhythmTap clears them after its countdown.
    /// </summary>
    private void OnValidateBindingStarted(InputAction.CallbackContext ctx)
    {
        m_validationButtonPress = true;
    }

    private void OnPointerPressStarted(InputAction.CallbackContext ctx)
    {
        m_inputPress = true;
    }

    private void OnValidateBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_validationButtonPress = false;
    }

    private void OnPointerPressCanceled(InputAction.CallbackContext ctx)
    {
        m_inputPress = false;
    }

    private void OnDpadNorthBindingStarted(InputAction.CallbackContext ctx)
    {
        m_dpadNorthButtonPress = true;
    }

    private void OnDpadSouthBindingStarted(InputAction.CallbackContext ctx)
    {
        m_dpadSouthButtonPress = true;
    }

    private void OnDpadWestBindingStarted(InputAction.CallbackContext ctx)
    {
        m_dpadWestButtonPress = true;
    }

    private void OnDpadEastBindingStarted(InputAction.CallbackContext ctx)
    {
        m_dpadEastButtonPress = true;
    }

    private void OnDpadNorthBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_dpadNorthButtonPress = false;
    }

    private void OnDpadSouthBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_dpadSouthButtonPress = false;
    }

    private void OnDpadWestBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_dpadWestButtonPress = false;
    }

    private void OnDpadEastBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_dpadEastButtonPress = false;
    }
    #endregion

    #region Technique
    /// <summary>
    /// Entry point that prepares the UI, the skin and the state for a hand, then starts the
    /// technique. Outside a tutorial face-card pick, the close, steal and rearrange tables are
    /// indexed by card count minus two, so the hand needs at least two cards.
    /// </summary>
    public void Run(Cards handCards, Cards stolenCards, CardConstraint cardConstraint)
    {
        enabled = true;
        // Stops coroutines left from an earlier run, so they cannot keep driving the skeleton or
        // the shared card lists.
        StopAllCoroutines();

        if (m_versaillesMode)
        {
            bool isFace = (cardConstraint.value & CardValue.Face) != 0 && ((cardConstraint.value & ~CardValue.Face) != 0);
            // If the constraint includes any face value, the card UI shows the Face mask;
            // otherwise it shows every value outside HighValueCards. The real constraint goes to
            // the hint card instead.
            CardValue mask = (cardConstraint.value & CardValue.Face) != 0
                ? CardValue.Face // Shows the face cards
                : (CardValue)(CardValue.All & ~CardValue.HighValueCards); // Reverses the high value cards selection
            CardConstraint constraint = new CardConstraint(mask, Suit.All);
            m_singleCardUI.Initialise(constraint, m_displayConstraint, false, true);

            m_hintUI.ShowHint(cardConstraint);
            m_showHintUI.SetActive(true);
        }
        else
        {
            m_singleCardUI.Initialise(cardConstraint, m_displayConstraint, true);
            m_showHintUI.SetActive(false);
        }

        for (int i = 0; i < m_interaction.Length; i++)
        {
            m_interaction[i].Deactivate();
        }

        // Preview keeps the order given by the caller; a normal run shuffles the hand in place
        // before it is stored.
        if (!Preview) handCards.Shuffle();

        m_cards = handCards;
        m_stolenCards = stolenCards;
        m_constraint = cardConstraint;

        ButtonPromptUIManager.Hide();
        m_sliderObject.gameObject.SetActive(false);
        m_controllerHelpUI.SetActive(false);
        m_pressUIInteraction.SetActive(false);

        for (int i = 0; i < m_interaction.Length; i++)
        {
            m_interaction[i].Deactivate();
        }

        for (int i = 0; i < m_selectionArrow.Length; i++)
        {
            m_selectionArrow[i].Deactivate();
        }

        // Captured after the shuffle. Everything below assumes the list length stays the same
        // until RhythmTap takes the top card.
        m_handCardCount = handCards.Count;

        // Clears the shared timing-window flag, which RhythmTap rewrites on every frame of the
        // slider.
        m_settings.m_insideTimingWindow.value = false;

        m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_handSkeleton.Skeleton);

        // Setup hand skin.
        m_handSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));

        // Rebuilds the composite skin from the player attachments plus the sticky-hand skin named
        // in settings. Slots are reset and the animation state applied, so the card attachments
        // exist on the skin before SetUpCards looks them up by slot and name.
        Skeleton skeleton = m_handSkeleton.Skeleton;
        skeleton.Skin.Clear();
        skeleton.Skin.AddAttachments(m_playerSkin);
        skeleton.Skin.AddAttachments(m_handSkeleton.Skeleton.Data.FindSkin(m_settings.m_stickyHandSkin));
        skeleton.SetSlotsToSetupPose();
        m_handAnimState.Apply(skeleton);
        
        SetUpCards();
        // Static pose for this hand size. The table is indexed by count minus one, so a four-card
        // hand uses entry 3.
        m_handAnimState.SetAnimation(0, m_settings.m_staticAnim[m_handCardCount - 1], true);

        // Resets the shared mistake flag, which only the clumsy-steal branch of RhythmTap sets.
        m_settings.rhythmMistake.value = false;

        if (Preview)
        {
            StartCoroutine(PreviewStickyHand());
        }
        else
        {
            // Passive suspicion timing starts here, and CardSelection calls StopTiming once a card
            // is chosen.
            if(m_settings.m_passiveSuspicion) suspicionSystem.StartTiming();

            StartCoroutine(CardSelection());
        }
    }
    #endregion

    #region Custom
    /// <summary>
    /// Plays the close and perfect-steal animations without input, between the start and end
    /// phases. No cards move between lists, and the rhythm slider is never shown.
    /// </summary>
    IEnumerator PreviewStickyHand()
    {
        m_singleCardUI.Initialise(CardConstraint.none, false, true);

        // CompletedPhase is yielded on, so each phase name acts as a wait point handed to the
        // phase controller.
        yield return m_settings.techPhaseController.CompletedPhase("start");

        TrackEntry trackEntry = m_handAnimState.SetAnimation(0, m_settings.m_closeDeckAnim[m_handCardCount - 2], false);
        yield return new WaitForSpineAnimationComplete(trackEntry);

        trackEntry = m_handAnimState.SetAnimation(0, m_settings.m_perfectStealAnim[m_handCardCount - 2], false);
        yield return new WaitForSpineAnimationComplete(trackEntry);

        yield return m_settings.techPhaseController.CompletedPhase("end");

        enabled = false;
    }

    /// <summary>
    /// Draws each hand card on its slot in the normal fan. Cards 0 to count - 2 use the cardblank
    /// slots by index, and the last card uses the TopCard slot. In the limbo version, any card that
    /// is not reference-equal to the limbo card gets the skull region instead of its own.
    /// </summary>
    void SetUpCards()
    {
        Skeleton skeleton = m_handSkeleton.Skeleton;

        Attachment topCardAttachment = skeleton.Skin.GetAttachment(m_slotName[m_slotName.Length - 1], m_attachmentName[m_attachmentName.Length - 1], skeleton);

        for (int i = 0; i < m_handCardCount; ++i)
        {
            Attachment attachment = i == m_handCardCount - 1 ? topCardAttachment : skeleton.Skin.GetAttachment(m_slotName[i], m_attachmentName[i], skeleton);

            AtlasRegion cardRegion = m_limboVersion && !ReferenceEquals(m_cards[i], m_settings.m_limboCard.value)
                ? CardAtlasRegions.instance.GetSkullCard()
                : CardAtlasRegions.instance[m_cards[i]];

            attachment.SetRegion(cardRegion, true);
        }

        skeleton.UpdateCache();
    }

    /// <summary>
    /// Works like SetUpCards, but for the rearrange skin. Cards up to chosenCard keep their normal
    /// slots, cards after it shift one entry down into the B slots, and the top card uses TopCardB.
    /// With four cards and chosenCard 1, card 2 goes to cardblank1B and card 3 to TopCardB.
    /// </summary>
    void SetUpShuffleCards(int chosenCard)
    {
        Skeleton skeleton = m_handSkeleton.Skeleton;

        for (int i = 0; i < m_handCardCount; ++i)
        {
            AtlasRegion cardRegion = m_limboVersion && !ReferenceEquals(m_cards[i], m_settings.m_limboCard.value) 
                ? CardAtlasRegions.instance.GetSkullCard() 
                : CardAtlasRegions.instance[m_cards[i]];

            Attachment attachment;
            if (i == m_handCardCount - 1)
            {
                attachment = skeleton.Skin.GetAttachment(
                    m_slotNameAlternative[m_slotNameAlternative.Length - 1],
                    m_attachmentNameAlternative[m_attachmentNameAlternative.Length - 1],
                    skeleton);
            }
            else
            {
                attachment = i <= chosenCard 
                    ? skeleton.Skin.GetAttachment(m_slotName[i], m_attachmentName[i], skeleton)
                    : skeleton.Skin.GetAttachment(m_slotNameAlternative[i - 1], m_attachmentNameAlternative[i - 1], skeleton);
            }

            attachment.SetRegion(cardRegion, true);
        }

        skeleton.UpdateCache();
    }

    /// <summary>
    /// Waits for the run phase and lets the player pick a card index. Unless the pick is already
    /// the top card, it then plays the rearrange sequence that rotates the pick to the top. The
    /// close-deck animation and RhythmTap follow.
    /// </summary>
    IEnumerator CardSelection()
    {
        yield return m_settings.techPhaseController.CompletedPhase("run");

        int chosenCardIndex = 0;
        bool pressed = false;
        if (m_controllerInputDevice)
        {
            // Only arrow 0 is highlighted at the start.
            for (int i = 0; i < m_selectionArrow.Length; i++)
            {
                if (i == chosenCardIndex)
                {
                    m_selectionArrow[i].Activate(InteractionType.Pressed);
                }
                else
                {
                    m_selectionArrow[i].Deactivate();
                }
            }

            // The pressed flag makes navigation edge-triggered: one step per push of the stick or
            // D-pad, re-armed only after both return to neutral.
            pressed = false;
            while (true)
            {
                if (m_inputPosition.x > 0.15f || m_dpadEastButtonPress)
                {
                    if (!pressed)
                    {
                        pressed = true;
                        // Moving right wraps from the top-card position back to 0, and from card
                        // count - 2 it jumps to the last arrow, which stands for the top card.
                        // With four cards and six arrows, the order is 0, 1, 2, 5, 0.
                        if (chosenCardIndex + 1 >= m_handCardCount)
                        {
                            chosenCardIndex = 0;
                        }
                        else
                        {
                            //To skip over the second to last square representing the last card from handCard list
                            if (chosenCardIndex + 1 == m_handCardCount - 1)
                            {
                                chosenCardIndex = m_selectionArrow.Length - 1;
                            }
                            else
                            {
                                chosenCardIndex++;
                            }
                        }
                        for (int i = 0; i < m_selectionArrow.Length; i++)
                        {
                            if (i == chosenCardIndex)
                            {
                                m_selectionArrow[i].Activate(InteractionType.Pressed);
                            }
                            else
                            {
                                m_selectionArrow[i].Deactivate();
                            }
                        }
                    }
                }
                else if (m_inputPosition.x < -0.15f || m_dpadWestButtonPress)
                {
                    if (!pressed)
                    {
                        pressed = true;
                        // Moving left mirrors this: 0 wraps to the last arrow, and the last arrow
                        // steps back to card count - 2. For four cards and six arrows, the order
                        // is 0, 5, 2, 1, 0.
                        if (chosenCardIndex - 1 < 0)
                        {
                            chosenCardIndex = m_selectionArrow.Length - 1;
                        }
                        else
                        {
                            //To skip over the second to last square representing the last card from handCard list
                            if (chosenCardIndex == m_selectionArrow.Length - 1)
                            {
                                chosenCardIndex = m_handCardCount - 2;
                            }
                            else
                            {
                                chosenCardIndex--;
                            }
                        }
                        for (int i = 0; i < m_selectionArrow.Length; i++)
                        {
                            if (i == chosenCardIndex)
                            {
                                m_selectionArrow[i].Activate(InteractionType.Pressed);
                            }
                            else
                            {
                                m_selectionArrow[i].Deactivate();
                            }
                        }
                    }
                }
                else if (Mathf.Abs(m_inputPosition.x) < 0.15f && !m_dpadEastButtonPress && !m_dpadWestButtonPress)
                {
                    pressed = false;
                }

                // The validation button confirms the currently highlighted arrow and leaves the
                // polling loop.
                if (m_validationButtonPress)
                {
                    for (int i = 0; i < m_selectionArrow.Length; i++)
                    {
                        if (i == chosenCardIndex)
                        {
                            m_selectionArrow[i].Activate(InteractionType.Pressed);
                        }
                        else
                        {
                            m_selectionArrow[i].Deactivate();
                        }
                    }
                    break;
                }

                yield return null;
            }
        }
        else if (!m_controllerInputDevice)
        {
            // Mouse path: every click target is armed, and the first one found that was pressed
            // and then released picks the card.
            for (int i = 0; i < m_interaction.Length; ++i)
            {
                m_interaction[i].Activate(InteractionType.None);
            }

            pressed = false;
            while (true)
            {
                for (int i = 0; i < m_interaction.Length; i++)
                {
                    if (m_interaction[i].hasReleasedAfterHavingBeenPressed)
                    {
                        pressed = true;
                        // The last click target always means the top card. When the hand is
                        // shorter than the target list, it maps to count - 1 instead of its own
                        // index.
                        if (m_handCardCount != m_interaction.Length && i == m_interaction.Length - 1)
                        {
                            chosenCardIndex = m_handCardCount - 1;
                        }
                        else
                        {
                            chosenCardIndex = i;
                        }

                        break;
                    }
                }

                if (pressed)
                {
                    for (int i = 0; i < m_interaction.Length; ++i)
                    {
                        m_interaction[i].Deactivate();
                    }

                    break;
                }

                yield return null;
            }
        }

        if (m_controllerInputDevice)
        {
            for (int i = 0; i < m_selectionArrow.Length; i++)
            {
                m_selectionArrow[i].Deactivate();
            }
        }

        // Converts the last arrow's index back to the top card's index, count - 1. Other arrow
        // indices are already card indices.
        if (m_controllerInputDevice)
        {
            if (chosenCardIndex == m_selectionArrow.Length - 1)
            {
                chosenCardIndex = m_handCardCount - 1;
            }
        }

        m_settings.m_objectiveText.value = "";

        // Any Face bit in the chosen card's value counts as high value here.
        bool highValueSelected = (m_cards[chosenCardIndex].value & CardValue.Face) != 0;
        // In tutorial mode, a face-card pick ends the coroutine after the highValue phase.
        // RhythmTap never starts, and the component stays enabled.
        if (m_tutorialMode && highValueSelected)
        {
            yield return m_settings.techPhaseController.CompletedPhase("highValue");
            yield break;
        }
        else
        {
            m_showHintUI.SetActive(false);
            m_singleCardUI.UpdateCardUI(m_cards[chosenCardIndex], true, m_limboVersion);
            if (!m_tutorialMode)
            {
                yield return m_settings.techPhaseController.CompletedPhase("choice");
            }

            suspicionSystem.StopTiming();

            // Only a pick below the top needs rearranging. Choosing the top card goes straight to
            // the close-deck animation.
            if (chosenCardIndex < m_handCardCount - 1)
            {
                Skeleton skeleton = m_handSkeleton.Skeleton;
                skeleton.Skin.Clear();
                skeleton.Skin.AddAttachments(m_playerSkin);
                // The rearrange skin is chosen by the picked index, so m_handRearrangeSkins needs
                // an entry for every non-top position.
                skeleton.Skin.AddAttachments(m_handSkeleton.Skeleton.Data.FindSkin(m_settings.m_handRearrangeSkins[chosenCardIndex]));
                skeleton.SetSlotsToSetupPose();
                skeleton.UpdateCache();
                m_handAnimState.Apply(skeleton);
                SetUpShuffleCards(chosenCardIndex);
                TrackEntry handEntry = m_handAnimState.SetAnimation(0, m_settings.m_rearrangeAnim[m_handCardCount - 2], false);
                // The card list is rotated at the animation's rearrange event, so the drawn cards
                // change order mid-motion. The regions are then redrawn with the same chosen
                // index, whose slot layout still matches the rearrange skin.
                yield return new WaitForSpineEvent(m_handAnimState, m_settings.m_rearrangeEvent);
                RearrangeCards(chosenCardIndex);
                SetUpShuffleCards(chosenCardIndex);
                yield return new WaitForSpineAnimationComplete(handEntry);

                // Restores the normal skin and redraws the rotated hand in the standard slots
                // before the deck closes.
                skeleton.Skin.Clear();
                skeleton.Skin.AddAttachments(m_playerSkin);
                skeleton.Skin.AddAttachments(m_handSkeleton.Skeleton.Data.FindSkin(m_settings.m_stickyHandSkin));
                skeleton.SetSlotsToSetupPose();
                skeleton.UpdateCache();
                m_handAnimState.Apply(skeleton);
                SetUpCards();
            }

            TrackEntry trackEntry = m_handAnimState.SetAnimation(0, m_settings.m_closeDeckAnim[m_handCardCount - 2], false);
            yield return new WaitForSpineAnimationComplete(trackEntry);

            if (!m_tutorialMode)
            {
                yield return m_settings.techPhaseController.CompletedPhase("rearrange");
            }
        }

        // RhythmTap runs as a separate coroutine, and CardSelection ends here.
        StartCoroutine(RhythmTap());
    }

    /// <summary>
    /// Rotates the first m_handCardCount cards so those after chosenCard come first and chosenCard
    /// ends on top, keeping relative order. With cards [A, B, C, D] and chosenCard 1, the result is
    /// [C, D, A, B]. temp holds exactly m_handCardCount entries.
    /// </summary>
    void RearrangeCards(int chosenCard)
    {
        List<Card> temp = new List<Card>();

        for (int i = chosenCard + 1; i < m_handCardCount; i++)
        {
            temp.Add(m_cards[i]);
        }

        for (int i = 0; i <= chosenCard; i++)
        {
            temp.Add(m_cards[i]);
        }

        for (int i = 0; i < m_cards.Count; i++)
        {
            m_cards[i] = temp[i];
        }
    }

    /// <summary>
    /// Shows the slider with a randomly placed perfect window and runs a countdown. It then
    /// advances the pointer until a press or the end of the track, and resolves the steal by when
    /// the press came.
    /// </summary>
    IEnumerator RhythmTap()
    {
        Skeleton skeleton = m_handSkeleton.Skeleton;
        // Resets slots and pose after the rearrange and close animations, before the slider phase.
        skeleton.SetSlotsToSetupPose();
        skeleton.UpdateCache();
        m_handAnimState.Apply(skeleton);

        // Slider width in pixels, used to turn the normalised window into pixel offsets.
        float x = m_sliderObject.gameObject.GetComponent<RectTransform>().sizeDelta.x;

        // randomRange is the window's half-width and rowRange its centre, both in slider units.
        // With width 400, centre 0.6 and half-width 0.1, the window is 0.5 to 0.7: offsetMin.x
        // becomes 200 and offsetMax.x becomes -120, insetting the highlight 200 pixels from the
        // left anchor and 120 from the right.
        float randomRange = Random.Range(m_settings.m_minCorrectRange, m_settings.m_maxCorrectRange);
        float rowRange = Random.Range(m_settings.m_minimumRange, m_settings.m_maximumRange);
        float correctSpaceMargin = x * (rowRange - randomRange);
        float correctSpaceMarginTwo = x * (rowRange + randomRange);

        float allignment = x - correctSpaceMarginTwo;
        m_minimalPerfectTime = rowRange - randomRange;
        m_maximumPerfectTime = rowRange + randomRange;

        // Change the value of margin for the CorrectSpace region.
        m_correctSpaceTransform.offsetMin = m_correctSpaceTransform.offsetMin.NewX(correctSpaceMargin);
        m_correctSpaceTransform.offsetMax = m_correctSpaceTransform.offsetMax.NewX(-allignment);

        m_sliderObject.gameObject.SetActive(true);
        m_sliderObject.value = 0f;
        m_sliderPointer.enabled = true;

        // A fixed three-second countdown, shared by the sound, the countdown UI and the wait
        // below.
        float countdownTimer = 3f;
        m_countdownSfx?.Play();
        m_countdownController.StartCountdown(countdownTimer);

        if (m_controllerInputDevice)
        {
            m_controllerHelpUI.SetActive(true);
            m_pressUIInteraction.SetActive(true);
        }

        yield return new WaitForSeconds(countdownTimer);

        // Presses made during the countdown are discarded here, because the flags keep their value
        // while a button is held.
        m_inputPress = false;
        m_validationButtonPress = false;

        float timer = 0f;
        while (timer <= 1f)
        {
            // Advances by the fraction of m_sliderCompletionTime that elapsed this frame, so a
            // full sweep takes that many seconds. At 60 fps with a 2-second completion time, each
            // frame adds about 0.0083.
            timer += Time.deltaTime / m_settings.m_sliderCompletionTime;

            m_sliderObject.value = timer;
            m_settings.m_insideTimingWindow.value = timer <= m_maximumPerfectTime && timer >= m_minimalPerfectTime;

            // The bound is checked before the increment, so the last frame can push the timer past
            // 1. A press on that frame is then resolved as a miss below.
            if (m_validationButtonPress || m_inputPress) break;
            yield return null;
        }
        
        m_pressUIInteraction.SetActive(false);
        m_controllerHelpUI.SetActive(false);
        // Clears the window flag whichever way the loop ended.
        m_settings.m_insideTimingWindow.value = false;

        // Miss: the track ran out. The technique is marked failed, the discard-all animation
        // plays, and no card is taken.
        if (timer >= 1f)
        {
            // failedTechniqueVar is only ever set from false to true here, so a failure already
            // recorded stays.
            if (failedTechniqueVar != null && !failedTechniqueVar.value) failedTechniqueVar.value = true;
            
            m_sliderPointer.enabled = false;
            m_sliderObject.gameObject.SetActive(false);

            if (m_settings.m_qteFeedbackMissedEvent != null) m_settings.m_qteFeedbackMissedEvent.Raise();
            
            TrackEntry trackEntry = m_handAnimState.SetAnimation(0, m_settings.m_discardAllAnim[m_handCardCount - 2], false);
            yield return new WaitForSpineAnimationComplete(trackEntry);

            if (m_tutorialMode)
            {
                yield return m_settings.techPhaseController.CompletedPhase("messTiming");
            }
        }
        else if (timer <= m_maximumPerfectTime && timer >= m_minimalPerfectTime)
        {
            // In this scenario we have a mistake.
            if (!m_constraint.IsSatisfiedByCard(m_cards[m_handCardCount - 1]) && failedTechniqueVar != null && !failedTechniqueVar.value)
                failedTechniqueVar.value = true;

            m_sliderObject.gameObject.SetActive(false);

            if (m_settings.m_qteFeedbackWellTimedEvent != null) m_settings.m_qteFeedbackWellTimedEvent.Raise();

            TrackEntry trackEntry = m_handAnimState.SetAnimation(0, m_settings.m_perfectStealAnim[m_handCardCount - 2], false);
            yield return new WaitForSpineAnimationComplete(trackEntry);

            // Clean steal: the top card is marked Tracked, taken from the hand through Take and
            // added to the stolen list. A well-timed press still fails the technique above if that
            // card does not satisfy the constraint.
            m_cards[m_handCardCount - 1].SetState(CardState.Tracked);
            m_stolenCards.Add(m_cards.Take(m_handCardCount - 1));

            if (m_tutorialMode)
            {
                yield return m_settings.techPhaseController.CompletedPhase("correct");
            }
        }
        else
        {
            // In this scenario we have a mistake.
            if (failedTechniqueVar != null && !failedTechniqueVar.value) failedTechniqueVar.value = true;

            m_sliderObject.gameObject.SetActive(false);

            if (m_settings.m_qteFeedbackMissedEvent != null) m_settings.m_qteFeedbackMissedEvent.Raise();

            TrackEntry trackEntry = m_handAnimState.SetAnimation(0, m_settings.m_mistakeStealAnim[m_handCardCount - 2], false);
            yield return new WaitForSpineAnimationComplete(trackEntry);

            // A press before the window, or after it but before the end of the track, still steals
            // the card. It also sets rhythmMistake and applies the clumsy-steal suspicion penalty.
            m_settings.rhythmMistake.value = true;
            suspicionSystem.Mistake(m_settings.m_clumsyStealSuspicion);

            m_cards[m_handCardCount - 1].SetState(CardState.Tracked);
            m_stolenCards.Add(m_cards.Take(m_handCardCount - 1));

            if (m_tutorialMode)
            {
                yield return m_settings.techPhaseController.CompletedPhase("messTiming");
            }
        }

        enabled = false;
    }
    #endregion
}
