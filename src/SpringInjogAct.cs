/*
 * Runs a two-part card technique. In the first part the left hand's spring animation is paused and
 * scrubbed card by card, driven by a leftward swipe (pointer) or stick and d-pad (gamepad), while
 * chosen cards are injogged into the right hand. In the second part a drop-shuffle animation moves
 * the deck between two stack skeletons and reorders the cards through ShufflePack. Run or
 * ResetTechnique resets the shared state and starts Preview or InteractionSequence, and both end
 * in EndScanning, which starts ContinueIntoSecondPart. Input callbacks only write fields that the
 * coroutines poll, and Spine UpdateComplete callbacks rebuild each skeleton's skin every frame
 * from m_cardIndex, m_markedCards and the hand counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using UnityEngine;
using UnityEngine.InputSystem;
using Random = UnityEngine.Random;

/// <summary>
/// Listens to the settings' exit and reset game events through OnEventRaised, and is enabled by Run
/// and disabled again when the second part finishes.
/// </summary>
public class SpringInjogAct : Technique, IGameEventListener
{
    //Data
    [InspectorButton("DebugRun")]
    [SerializeField]private  SpringInjogSettings m_settings;

    //PART I GameObject
    [Header("PART I")] [SerializeField]private  GameObject m_firstPartGameObject;
    
    //Skeletons components
    [Header("Skeletons")]
    [SerializeField] private  SkeletonAnimation m_leftHand;
    [SerializeField] private  SkeletonAnimation m_rightHand;
    
    //Interaction
    [Header("Interactions")]
    [SerializeField] private  Interaction m_cardMarkInteraction;
    [SerializeField] private  HandStackUIController m_handStackUI;
    [SerializeField] private  UICardDeckDisplay m_uiDeckDisplay;
    
    //Test Data
    [SerializeField] private  bool m_tutorialRun;//Disables UI for the tutorial
    [SerializeField] private  bool m_previewMode;//Enabled UI for the scripted part of tutorial
    [SerializeField] private  bool m_carriageScene;// Enables the slowing down of cards when nearing an ace

    //PART II GameObjects
    [Header("PART II")] [SerializeField]private  GameObject m_secondPartGameObject;
    
    //Skeletons components
    [Header("Skeletons")]
    [SerializeField] private  SkeletonAnimation m_skeletonA;
    /// <summary>
    /// Skeleton A shows the stack that drops cards and skeleton B the stack that receives them;
    /// their skin callbacks are attached only in ContinueIntoSecondPart.
    /// </summary>
    [SerializeField] private  SkeletonAnimation m_skeletonB;
    
    //Data
    private CardsVar m_cards;
    /// <summary>
    /// Its StackDepth caps how many cards may be marked, and IsSatisfiedBy decides the failure flag
    /// in EndScanning.
    /// </summary>
    private StackConstraints m_stack;

    //InputDevice
    private bool m_controllerInputDevice = false;
    
    //Interaction Logic
    private int m_cardIndex = 0;
    /// <summary>
    /// Indices already marked, so a card can't be marked twice.
    /// </summary>
    private List<int> m_chosenCardPositions;
    /// <summary>
    /// Marks in the order they were made, each with the bucket it falls in; Preview fills it with
    /// aces only, and the second part drops entries and then clears it.
    /// </summary>
    private List<StackedCard> m_markedCards;
    /// <summary>
    /// One past the most recently marked index; the scan wraps back here instead of to zero, and
    /// the loop ends when it nears the end of the deck.
    /// </summary>
    private int m_lastChosenCardIndex = 0;
    /// <summary>
    /// Left, right and per-drop counts exist for the second part; the left count starts at the full
    /// deck in Run.
    /// </summary>
    private int m_leftHandCardCount = 0;
    private int m_rightHandCardCount = 0;
    private int m_toTransfer = 0;
    /// <summary>
    /// Set by EndScanning so Update no longer shows the mark button again after a dialogue closes.
    /// </summary>
    private bool m_endSequence;
    
    //Controller
    private bool m_cardSelection = false;
    private bool m_cardSelectionEnd = false;
    private bool m_controllerCardSelecting = false;
    private bool m_selectionState = false;
    
    //Internal Controls
    private bool m_shuffleShowHandsOnRightHand = false;
    /// <summary>
    /// Handle of the Preview or InteractionSequence coroutine so EndScanning can stop it.
    /// </summary>
    private Coroutine m_mainCoroutine;
    /// <summary>
    /// Set by the exit event and checked by the main interaction loop at the start of each pass.
    /// </summary>
    private bool m_shouldExitTechnique = false;
    /// <summary>
    /// Player character skins from SpineSkinSelector, merged into the hand skins on every update.
    /// </summary>
    private Skin m_leftSkin;
    private Skin m_rightSkin;

    //InputSystm
    private GameplayInputActions m_inputActions;
    /// <summary>
    /// Holds the pointer position in pointer mode; in gamepad mode it receives the
    /// PointerInteractionController value, whose x is read as the stick's horizontal axis.
    /// </summary>
    private Vector2 m_inputPosition;
    /// <summary>
    /// In gamepad mode this is set true in _OnEnable and only the pointer cancel handler clears it,
    /// so the swipe branch of the loop runs on every frame.
    /// </summary>
    private bool m_inputPressed;
    private bool m_controllerValidatePress;
    private bool m_dpadNorthButtonPress;
    private bool m_dpadSouthButtonPress;
    private bool m_dpadWestButtonPress;
    private bool m_dpadEastButtonPress;


    //Members
    private readonly string[] m_slotLeftName = { "BottomCard" };
    private readonly string[] m_attachmentLeftName = { "cardblank" };

    /// <summary>
    /// Thirteen slots of four cards each; the code addresses them in reverse, as Length - 1 -
    /// bucket, so the last entry is treated as the top of the packet.
    /// </summary>
    private readonly string[] m_slotRightName =
    {
        "Cards 1-4",
        "Cards 5-8",
        "Cards 9-12",
        "Cards 13-16",
        "Cards 17-20",
        "Cards 21-24",
        "Cards 25-28",
        "Cards 29-32",
        "Cards 33-36",
        "Cards 37-40",
        "Cards 41-44",
        "Cards 45-48",
        "Cards 49-52"
    };
    
    /// <summary>
    /// Injogged counterparts of the slots above, addressed with the same reversed index.
    /// </summary>
    private readonly string[] m_slotRightInjogName =
    {
        "Cards 1-4 Injogged",
        "Cards 5-8 Injogged",
        "Cards 9-12 Injogged",
        "Cards 13-16 Injogged",
        "Cards 17-20 Injogged",
        "Cards 21-24 Injogged",
        "Cards 25-28 Injogged",
        "Cards 29-32 Injogged",
        "Cards 33-36 Injogged",
        "Cards 37-40 Injogged",
        "Cards 41-44 Injogged",
        "Cards 45-48 Injogged",
        "Cards 49-52 Injogged"
    };

    private readonly string[] m_attachmentRightName = { "cardblank" };

    public override string TechniqueName => "SlipString";
    public bool TutorialRun
    {
        get => m_tutorialRun;
        set => m_tutorialRun = value;
    }
    public bool PreviewMode
    {
        get => m_previewMode;
        set => m_previewMode = value;
    }
    /// <summary>
    /// Write-only; Run copies it into the shared settings flag, and _OnDisable clears that flag
    /// again.
    /// </summary>
    public bool CarriageScene
    {
        set => m_carriageScene = value;
    }

    /// <summary>
    /// Shortcuts to the hands' animation states used to play and scrub tracks.
    /// </summary>
    private Spine.AnimationState m_leftHandAnimState => m_leftHand.AnimationState;
    private Spine.AnimationState m_rightHandAnimState => m_rightHand.AnimationState;


    /// <summary>
    /// Resets the settings test deck, builds a hand-of-kind constraint over aces of any suit sized
    /// by the table's seat count, and runs the technique with them.
    /// </summary>
    private void DebugRun()
    {
        m_settings.m_testDeck.value.FreshDeck(true);
        var constraint1 = new HandOfKindConstraint(m_settings.m_tableData.value.seats.Length, 1, 1, new CardConstraint(CardValue.Ace, Suit.All));
        Run(m_settings.m_testDeck,constraint1);
    }

    /// <summary>
    /// Hooks the two game events and either the pointer handlers or the gamepad handlers, never
    /// both, according to the scheme active at this moment.
    /// </summary>
    protected override void _OnEnable()
    {
        base._OnEnable();
        m_settings.m_exitTechnique.RegisterListener(this);
        m_settings.m_resetTechnique.RegisterListener(this);
        
        if (InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad)
        {
            m_controllerInputDevice = true;
            // Gamepad has no press or release, so the loop is told the input is held for the whole
            // run.
            m_inputPressed = true;
        }
        else
        {
            m_controllerInputDevice = false;
        }
        
        // The action maps are registered before handlers attach, and both maps are registered in
        // either scheme.
        InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());

        if (!m_controllerInputDevice)
        {
            m_inputActions.Pointer.PointerInteraction.performed += OnPointerInteractionPerformed;
            m_inputActions.Pointer.PointerPress.started += OnPointerPressStarted;
            m_inputActions.Pointer.PointerPress.canceled += OnPointerPressCanceled;
        }
        else if (m_controllerInputDevice)
        {
            m_inputActions.Pointer.PointerInteractionController.performed += OnPointerInteractionPerformed;
            m_inputActions.Pointer.ValidateBinding.started += OnValidateBindingStarted;
            m_inputActions.Pointer.ValidateBinding.canceled += OnValidateBindingCanceled;
            
            //DPad
            m_inputActions.DPad.Up.performed += OnDpadNorthBindingStarted;
            m_inputActions.DPad.Down.performed += OnDpadSouthBindingStarted;
            m_inputActions.DPad.Left.performed += OnDpadWestBindingStarted;
            m_inputActions.DPad.Right.performed += OnDpadEastBindingStarted;
        
            m_inputActions.DPad.Up.canceled += OnDpadNorthBindingCanceled;
            m_inputActions.DPad.Down.canceled += OnDpadSouthBindingCanceled;
            m_inputActions.DPad.Left.canceled += OnDpadWestBindingCanceled;
            m_inputActions.DPad.Right.canceled += OnDpadEastBindingCanceled;
        }
        
        // Hides the mark button until Run sets it from the preview flag.
        preventRightButtonDisplayVar.value = true;
    }
    /// <summary>
    /// Removes exactly the handlers _OnEnable added, because it tests the same device flag that was
    /// recorded then.
    /// </summary>
    protected override void _OnDisable()
    {
        base._OnDisable();
        // Clears the shared carriage flag so it doesn't stay on after this technique stops.
        m_settings.m_carriageScene.value = false;
        m_settings.m_exitTechnique.UnregisterListener(this);
        m_settings.m_resetTechnique.UnregisterListener(this);
        
        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());
        
        if (!m_controllerInputDevice)
        {
            m_inputActions.Pointer.PointerInteraction.performed -= OnPointerInteractionPerformed;
            m_inputActions.Pointer.PointerPress.started -= OnPointerPressStarted;
            m_inputActions.Pointer.PointerPress.canceled -= OnPointerPressCanceled;
        }
        else if (m_controllerInputDevice)
        {
            m_inputActions.Pointer.PointerInteractionController.performed -= OnPointerInteractionPerformed;
            m_inputActions.Pointer.ValidateBinding.started -= OnValidateBindingStarted;
            m_inputActions.Pointer.ValidateBinding.canceled -= OnValidateBindingCanceled;
            
            //DPad
            m_inputActions.DPad.Up.performed -= OnDpadNorthBindingStarted;
            m_inputActions.DPad.Down.performed -= OnDpadSouthBindingStarted;
            m_inputActions.DPad.Left.performed -= OnDpadWestBindingStarted;
            m_inputActions.DPad.Right.performed -= OnDpadEastBindingStarted;
        
            m_inputActions.DPad.Up.canceled -= OnDpadNorthBindingCanceled;
            m_inputActions.DPad.Down.canceled -= OnDpadSouthBindingCanceled;
            m_inputActions.DPad.Left.canceled -= OnDpadWestBindingCanceled;
            m_inputActions.DPad.Right.canceled -= OnDpadEastBindingCanceled;
        }
    }

    /// <summary>
    /// Caches the shared input action wrapper that _OnEnable and _OnDisable subscribe to.
    /// </summary>
    private void Awake()
    {
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    /// <summary>
    /// Serves both the pointer position action and the gamepad pointer action, which share this
    /// field.
    /// </summary>
    private void OnPointerInteractionPerformed(InputAction.CallbackContext ctx)
    {
        m_inputPosition = ctx.ReadValue<Vector2>();
    }
    
    private void OnPointerPressStarted(InputAction.CallbackContext ctx)
    {
        m_inputPressed = ctx.ReadValueAsButton();
    }
    
    private void OnPointerPressCanceled(InputAction.CallbackContext ctx)
    {
        m_inputPressed = false;
    }
    
    /// <summary>
    /// Gamepad validate press; the loop consumes it by setting it back to false, so one press marks
    /// at most one card.
    /// </summary>
    private void OnValidateBindingStarted(InputAction.CallbackContext ctx)
    {
        m_controllerValidatePress = ctx.ReadValueAsButton();
    }
    
    private void OnValidateBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_controllerValidatePress = false;
    }

    /// <summary>
    /// D-pad state is only held while the direction is down; the loop turns east into a positive
    /// step and west into a negative one.
    /// </summary>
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

    /// <summary>
    /// Entry point: stores the deck and constraint, resets all scan and UI state, rebinds the hand
    /// skin callbacks and starts Preview or InteractionSequence depending on PreviewMode.
    /// </summary>
    public void Run(CardsVar deck,StackConstraints constraint)
    {
        //Prepare the technique
        enabled = true;
        // Stops any earlier run, including a second-part shuffle still playing.
        StopAllCoroutines();
        
        //Set Skeleton to pre-injog
        m_secondPartGameObject.SetActive(false);
        m_firstPartGameObject.SetActive(true);
        
        //Setup the deck
        m_cards = deck;
        m_stack = constraint;

        // Publishes the carriage flag through the settings so other listeners see it for this run.
        m_settings.m_carriageScene.value = m_carriageScene;
      
        //update fade aces
        var hasAce = false;
        // The deck display fades aces only when some stack position requires exactly an ace of any
        // suit.
        for (var i = 0; i < constraint.StackDepth; i++)
        {
            if (constraint.GetConstraint(i) == new CardConstraint(CardValue.Ace, Suit.All))
            {
                hasAce = true;
                break;    
            }
        }
        
        m_uiDeckDisplay.fadeAces = hasAce;
        
        //setup the UI variables
        preventRightButtonDisplayVar.value = m_previewMode;
        
        //Setup Interaction
        m_cardIndex = 0;
        // Every card starts in the left hand and none in the right.
        m_leftHandCardCount = m_cards.value.Count; 
        m_rightHandCardCount = 0;
        
        m_cards.value.cardIndex = m_cardIndex;
        m_cards.Raise();

        m_lastChosenCardIndex = 0;
        m_cardSelection = false;
        m_cardSelectionEnd = false;
        m_controllerCardSelecting = false;
        m_endSequence = false;
        m_selectionState = false;
        m_shuffleShowHandsOnRightHand = false;

        m_shouldExitTechnique = false;
        
        //Setup UI display
        m_handStackUI.gameObject.SetActive(!PreviewMode);
        m_uiDeckDisplay.gameObject.SetActive(!PreviewMode);
        // The constraint and deck UI are only set up when they are shown; in preview mode both
        // stay hidden.
        if (!PreviewMode)
        {
            m_handStackUI.Initialise(
                constraint, true, ConstraintDisplayMode.Normal, false, FocussedPlayer.None,
                HandStackUIController.FocusType.Tint, true, false
            );
            m_uiDeckDisplay.SetupDisplay(m_cards, true, false);
        }

        ButtonPromptUIManager.Hide();
        
        // New lists, so marks from an earlier run can't leak into this one.
        m_chosenCardPositions = new List<int>();
        m_markedCards = new List<StackedCard>();

        //Setup the skins
        m_leftSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_leftHand.Skeleton);
        m_rightSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_rightHand.Skeleton);

        //Reset update callbacks
        m_rightHand.UpdateComplete -= SkinRightUpdate;  
        m_leftHand.UpdateComplete -= SkinLeftUpdate;
            
        //Reset skins
        m_rightHand.Skeleton.SetSkin(new Skin("displaySkin"));
        m_rightHand.UpdateComplete += SkinRightUpdate;
        m_leftHand.Skeleton.SetSkin(new Skin("displaySkin"));
        m_leftHand.UpdateComplete += SkinLeftUpdate;
            
        //Reset first skeleton
        m_skeletonA.UpdateComplete -= SkinStackAUpdate;  
        m_skeletonB.UpdateComplete -= SkinStackBUpdate;
        
        if (PreviewMode)
        {
            m_mainCoroutine = StartCoroutine(Preview());
        }
        else
        {
            m_mainCoroutine = StartCoroutine(InteractionSequence());
        }
    }

    /// <summary>
    /// Restarts scanning on the stored deck and constraint, so Run must have been called first;
    /// unlike Run it shuffles the deck, always initialises the UI, leaves the carriage flag as is
    /// and always starts InteractionSequence, even in preview mode.
    /// </summary>
    public void ResetTechnique()
    {
        //Stop running animation
        StopAllCoroutines();
        
        //Set skeletons
        m_secondPartGameObject.SetActive(false);
        m_firstPartGameObject.SetActive(true);

        //setup UI
        preventRightButtonDisplayVar.value = m_previewMode;
        
        // Drops any pending mark interaction from the interrupted run.
        m_cardMarkInteraction.Deactivate();
        
        // Shuffled so the restarted scan doesn't replay the same order.
        m_cards.value.Shuffle();

        var hasAce = false;
        for (var i = 0; i < m_stack.StackDepth; i++)
        {
            if (m_stack.GetConstraint(i) == new CardConstraint(CardValue.Ace, Suit.All))
            {
                hasAce = true;
                break;    
            }
        }
        
        m_uiDeckDisplay.fadeAces = hasAce;
        
        //Setup Interaction
        m_cardIndex = 0;
        m_leftHandCardCount = m_cards.value.Count; 
        m_rightHandCardCount = 0;
        
        m_cards.value.cardIndex = m_cardIndex;
        m_cards.Raise();

        m_lastChosenCardIndex = 0;
        m_cardSelection = false;
        m_cardSelectionEnd = false;
        m_controllerCardSelecting = false;
        m_endSequence = false;
        
        
        m_selectionState = false;
        m_shuffleShowHandsOnRightHand = false;

        m_shouldExitTechnique = false;
        
        //Setup UI
        m_handStackUI.gameObject.SetActive(!PreviewMode);
        m_uiDeckDisplay.gameObject.SetActive(!PreviewMode);
        m_handStackUI.Initialise(m_stack, true, ConstraintDisplayMode.Normal, false, FocussedPlayer.None, HandStackUIController.FocusType.Tint, true, false);
        m_uiDeckDisplay.SetupDisplay(m_cards, true, false);

        ButtonPromptUIManager.Hide();
        
        m_chosenCardPositions = new List<int>();
        m_markedCards = new List<StackedCard>();

        //Reset update callbacks
        m_rightHand.UpdateComplete -= SkinRightUpdate;  
        m_leftHand.UpdateComplete -= SkinLeftUpdate;
            
        //Reset skins
        m_rightHand.Skeleton.SetSkin(new Skin("displaySkin"));
        m_rightHand.UpdateComplete += SkinRightUpdate;
        m_leftHand.Skeleton.SetSkin(new Skin("displaySkin"));
        m_leftHand.UpdateComplete += SkinLeftUpdate;
            
        //Reset first skeleton
        m_skeletonA.UpdateComplete -= SkinStackAUpdate;  
        m_skeletonB.UpdateComplete -= SkinStackBUpdate;
        
        m_mainCoroutine = StartCoroutine(InteractionSequence());
    }
    
    /// <summary>
    /// Outside preview mode, hides the mark button while a dialogue is showing and shows it again
    /// once the dialogue closes, unless scanning has already ended.
    /// </summary>
    private void Update()
    {
        if(m_previewMode) return;
        
        //Enable/Disable card mark button if player looks at the dialogue box
        var inDialogueScene = DialogueController.instance != null && DialogueController.instance.isDialogueShowing;
        var buttonShown = preventRightButtonDisplayVar.value;

        if (inDialogueScene && !buttonShown)
        {
            preventRightButtonDisplayVar.value = true;
        }
        else if (DialogueController.instance != null && !inDialogueScene && buttonShown && !m_endSequence)
        {
            preventRightButtonDisplayVar.value = false;
        }
    }
    
    /// <summary>
    /// Scripted scan that marks every ace automatically: it scrubs the paused hand tracks one card
    /// at a time, pushes the right hand forward for each run of consecutive aces, and stops once
    /// all the deck's aces are found.
    /// </summary>
    private IEnumerator Preview()
    {
        //Set the vars for previewing
        if (m_cards.value[0].value == CardValue.Ace)
        {
            var firstCard = m_cards.value.Take(0);
            m_cards.value.Insert(1, firstCard);
        }
        
        if (m_cards.value[m_cards.value.Count-1].value == CardValue.Ace)
        {
            var lastCard = m_cards.value.Take(m_cards.value.Count - 1);
            m_cards.value.Insert(m_cards.value.Count - 2,lastCard);
        }

        //Setup tracks
        var trackEntry = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftStartSpringAnimation, false);
        yield return new WaitForSpineAnimationComplete(trackEntry);
        
        yield return m_settings.techPhaseController.CompletedPhase("start");
        
        trackEntry = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftSpringAnimation, false);
        var forwardTrackEntry = m_rightHandAnimState.SetAnimation(0, m_settings.m_rightSpringAnimation, false);
        // Both tracks are paused and driven only by setting TrackTime from the card index.
        trackEntry.TimeScale = 0;
        forwardTrackEntry.TimeScale = 0;
        
        // Seconds of animation per card: with an AnimationEnd of 2.6 and 52 cards each card is
        // 0.05, so index 10 sets TrackTime to 0.5.
        var leftStep = trackEntry.AnimationEnd / m_cards.value.Count;
        var rightStep = forwardTrackEntry.AnimationEnd / m_cards.value.Count;

        var acesFound = 0;
        
        while (m_cardIndex < m_cards.value.Count)
        {
            if (m_cards.value[m_cardIndex].value == CardValue.Ace)
            {
                acesFound++;
                
                yield return new WaitForSeconds(0.125f);

                // Bucket of the ace: with 13 skins and 52 cards, index 10 gives 13 × 10/52 = 2.5,
                // rounded up to 3.
                var bucketIndex = Mathf.CeilToInt(m_settings.m_rightCardSkins.Length *
                                                  Mathf.InverseLerp(0, m_cards.value.Count, m_cardIndex));
                
                // Preview records marks directly and doesn't call MarkCard, so no card states
                // change and m_chosenCardPositions stays empty.
                m_markedCards.Add(new StackedCard(m_cardIndex, bucketIndex, m_cards.value[m_cardIndex]));
                
                m_cardIndex++;

                forwardTrackEntry = m_rightHandAnimState.SetAnimation(0, m_settings.m_rightForwardAnimation, false);
                yield return new WaitForSpineAnimationComplete(forwardTrackEntry);

                // Aces that follow straight after are marked while the right hand stays forward,
                // each still scrubbing both tracks.
                while (m_cards.value[m_cardIndex].value == CardValue.Ace)
                {
                    acesFound++;
                    
                    yield return new WaitForSeconds(0.125f);
                
                    trackEntry.TrackTime = leftStep * m_cardIndex;
                    forwardTrackEntry.TrackTime = rightStep * m_cardIndex;
                    
                    bucketIndex = Mathf.CeilToInt(m_settings.m_rightCardSkins.Length *
                                                      Mathf.InverseLerp(0, m_cards.value.Count, m_cardIndex));
                    
                    m_markedCards.Add(new StackedCard(m_cardIndex, bucketIndex, m_cards.value[m_cardIndex]));
                    
                    m_cardIndex++;
                }

                // After the backward animation the paused spring track is recreated, and the scrub
                // below sets its TrackTime.
                forwardTrackEntry = m_rightHandAnimState.SetAnimation(0, m_settings.m_rightBackwardAnimation, false);
                yield return new WaitForSpineAnimationComplete(forwardTrackEntry);

                forwardTrackEntry = m_rightHandAnimState.SetAnimation(0, m_settings.m_rightSpringAnimation, false);
                forwardTrackEntry.TimeScale = 0;


                // Stops once the found aces reach the deck's ace count, even if cards remain.
                if(acesFound >= m_cards.value.valueCounts[Cards.CardValueToCardValueIndex(CardValue.Ace)])
                    break;
            }

            trackEntry.TrackTime = leftStep * m_cardIndex;
            forwardTrackEntry.TrackTime = rightStep * m_cardIndex;
            
            // Non-ace cards advance every 0.02 seconds, with the ace pauses above at 0.125.
            yield return new WaitForSeconds(0.02f);

            m_cardIndex++;
        }
        
        trackEntry = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftEndSpringAnimation, false);
        yield return new WaitForSpineAnimationComplete(trackEntry);
        
        EndScanning();
    }
    
    /// <summary>
    /// Runs after each left-hand update: publishes the current card as the alternate context card,
    /// rebuilds the skin and puts the current card's image on the bottom-card slot.
    /// </summary>
    private void SkinLeftUpdate(ISkeletonAnimation animated)
    {
        m_settings.m_contextCardAlt.value = m_cards.value[m_cardIndex];
        
        var skeleton = m_leftHand.Skeleton;

        // The skin is cleared and rebuilt from the character skin plus the configured hand skin on
        // every frame.
        skeleton.Skin.Clear();
        
        SkinUtilities.AddAttachments(skeleton.Skin, m_leftSkin);
        SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_leftHandSkin));

        // At the wrap point m_cardIndex can equal the count, so the image is only set for a valid
        // index.
        if (m_cardIndex < m_cards.value.Count)
        {
            var cardRegionX = CardAtlasRegions.instance[m_cards.value[m_cardIndex]];
            var attachmentA = SkinUtilities.GetAttachment(skeleton.Skin, m_slotLeftName[0], m_attachmentLeftName[0], skeleton);
            attachmentA.SetRegion(cardRegionX, true);
        }
        
        // Resetting slots makes them take the new skin's attachments, and re-applying the
        // animation state restores the animated pose in the same frame.
        skeleton.SetSlotsToSetupPose();
        m_leftHandAnimState.Apply(skeleton);
    }

    /// <summary>
    /// Rebuilds the right hand's packet each frame: plain or injogged bucket skins up to the
    /// current bucket, the marked cards' faces in injog slots, and the face shown on top of each
    /// plain group.
    /// </summary>
    private void SkinRightUpdate(ISkeletonAnimation animated)
    {
        var skeleton = m_rightHand.Skeleton;

        // Current bucket, clamped to the skin count: with 13 skins and 52 cards, index 30 gives
        // ceil(7.5) = 8.
        var bucketIndex = Mathf.CeilToInt(m_settings.m_rightCardSkins.Length * Mathf.InverseLerp(0, m_cards.value.Count, m_cardIndex));
        bucketIndex = (int)Mathf.Clamp(bucketIndex, 0, m_settings.m_rightCardSkins.Length);

        skeleton.Skin.Clear();
        
        SkinUtilities.AddAttachments(skeleton.Skin, m_rightSkin);
        SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_rightHandSkin));
        

        // With nothing scanned yet the hand shows the empty-hand skin and no card faces.
        if (m_cardIndex == 0) //reset hand
        {
            SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_rightEmptySkin)); 
        }
        else // has card that may or may not be injogged currently
        {           
            //Revealed Bucket Index. This means the bucket can still be visible dependent on skin applied
            var revealedBucketIndex = 100;
                        
            //Cycle through position i up to and including the bucket index
            for (var i = 0; i <= bucketIndex; i++)
            {
                //if the index matches we need to take into account if there is an ace or if card is selected
                var markedCardExists = false;
                // Only the first mark found for a bucket is drawn, because each branch ends with a
                // break.
                foreach (var markedCard in m_markedCards)
                {
                    if (markedCard.bucketIndex == i)
                    {
                        //The bucket has a marked card - but not selected yet
                        markedCardExists = true;
                        
                        //special scenario where its the first bucket so last skin was not injogged
                        if (i == 0 && markedCard.cardIndex > 0 && revealedBucketIndex != i)
                        {
                            SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_rightCardSkins[(m_settings.m_rightCardSkins.Length-1)-i]));
                            SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_rightInjogCardSkins[(m_settings.m_rightInjogCardSkins.Length-2) - i]));
                            
                            revealedBucketIndex = i + 1;
                            
                            var cardRegion2X = CardAtlasRegions.instance[markedCard.card];
                            var attachment2X = SkinUtilities.GetAttachment(skeleton.Skin, m_slotRightInjogName[(m_slotRightInjogName.Length - 1) - revealedBucketIndex ], m_attachmentRightName[0], skeleton);
                            attachment2X.SetRegion(cardRegion2X, true);
                            
                            //exit loop
                            break;
                        }

                        //Already shown
                        if (revealedBucketIndex == i) //should not happen but just to be sure..
                        {
                            break;
                        }
                        
                        //not shown - makes sure the skin is no less than the bucket index skin
                        var skinIndex = Mathf.Clamp(m_settings.m_rightInjogCardSkins.Length-1-i, 0 , m_settings.m_rightInjogCardSkins.Length -1);

                        //Apply the injogged skins and mark revealed index
                        SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_rightInjogCardSkins[skinIndex]));
                        revealedBucketIndex = i;
                            
                        //special scenario when it reached the bucket index skin
                        if (i == bucketIndex-1 || i == bucketIndex)
                        {
                            if (!m_selectionState)
                            {
                                if(i+1 < m_settings.m_rightCardSkins.Length)
                                    SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_rightCardSkins[(m_settings.m_rightCardSkins.Length - 2) - i]));
                            }
                        }

                        skinIndex = Mathf.Clamp(m_slotRightInjogName.Length-1-revealedBucketIndex, 0 , m_settings.m_rightInjogCardSkins.Length -1);
                        
                            
                        //After we have applied the skin card image
                        var cardRegionX = CardAtlasRegions.instance[markedCard.card];
                        var attachmentX = SkinUtilities.GetAttachment(skeleton.Skin, m_slotRightInjogName[skinIndex ], m_attachmentRightName[0], skeleton);
                        attachmentX.SetRegion(cardRegionX, true);

                        break;//we stop here, because we won't need the rest of the skins for this index
                    }
                }

                //If there were not marked cards, apply and reveal the next unshown bucket
                if(!markedCardExists)
                {
                    // Buckets without marks get their plain skin only below the current bucket, so
                    // the current bucket itself stays hidden.
                    if (i < bucketIndex)
                    {
                        SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_rightCardSkins[(m_settings.m_rightCardSkins.Length-1)-i]));
                    }
                        
                }
                    

            }

            //Handle the revealed bucket being the last bucket applying the top level card image
            if (m_markedCards.Count > 0) //cards need to be selected
            {
                //if the first card has already been found the first bucket has been swapped, assign top card
                if (m_markedCards[0].cardIndex > 0)
                {
                    var cardRegionX = CardAtlasRegions.instance[m_cards.value[0]];
                    var attachment = SkinUtilities.GetAttachment(skeleton.Skin, m_slotRightName[(m_slotRightName.Length - 1)], m_attachmentRightName[0], skeleton);
                    attachment?.SetRegion(cardRegionX, true);
                }
                
                var nextBucketIndex = m_markedCards[0].bucketIndex;
                var markedCardIndex = m_markedCards[0].cardIndex;
                        
                //cycle through the marked cards in last buckets and apply the card images on the outer skeleton
                var nextStart = 0;
                // Groups marks whose buckets are equal or adjacent and shows the card just after
                // each group's last mark in the plain slot one bucket above; marks at card 10
                // (bucket 3) and card 14 (bucket 4) form one group, so slot 13 - 1 - 5 = 7 shows
                // card 15.
                for (var i = 0; i <= bucketIndex; i++)
                {
                    var index = 0;
                            
                    if (i == nextBucketIndex && nextStart < m_markedCards.Count)
                    {
                        for (var j = nextStart; j < m_markedCards.Count; j++)
                        {
                            if (nextBucketIndex != m_markedCards[j].bucketIndex &&
                                nextBucketIndex + 1 != m_markedCards[j].bucketIndex)
                                break;
                            
                            nextBucketIndex = m_markedCards[j].bucketIndex;
                            markedCardIndex = m_markedCards[j].cardIndex;
                            index = j;
                        }

                        nextStart = index + 1;
                        
                        //If its not the next marked card top down for example index -1 (which might need to be handled within slot drawing)
                        var slotIndex =
                            m_slotRightName.Length - 1 -
                            (nextBucketIndex + 1);
                        // A group reaching the last bucket gives an index below zero, and no face
                        // is drawn for it.
                        if (slotIndex >= 0 && slotIndex < m_slotRightName.Length)
                        {
                            var cardRegionX = CardAtlasRegions.instance[m_cards.value[markedCardIndex+1]];
                            var attachment2X = SkinUtilities.GetAttachment(skeleton.Skin, m_slotRightName[(m_slotRightName.Length - 1) - (nextBucketIndex+1)], m_attachmentRightName[0], skeleton);
                            attachment2X.SetRegion(cardRegionX, true);
                        }

                        // Moves the search to the first mark of the next group so a later i can
                        // match its bucket.
                        if (nextStart < m_markedCards.Count)
                        {
                            nextBucketIndex = m_markedCards[nextStart].bucketIndex;
                            markedCardIndex = m_markedCards[nextStart].cardIndex;
                        }
                    }
                }
            }
            else//no cards injogged, just (re)set the top level card image
            {
                // With no marks the top slot always shows card 0.
                var cardRegionX = CardAtlasRegions.instance[m_cards.value[0]];
                var attachmentX = SkinUtilities.GetAttachment(skeleton.Skin, m_slotRightName[(m_slotRightName.Length - 1)], m_attachmentRightName[0], skeleton);
                attachmentX.SetRegion(cardRegionX, true);
            }
        }
        
        skeleton.SetSlotsToSetupPose();
        m_rightHandAnimState.Apply(skeleton);
    }
    
    /// <summary>
    /// Rebuilds the dropping stack's skin each frame from the left-hand count, showing the cards
    /// about to drop and any injogged buckets.
    /// </summary>
    private void SkinStackAUpdate(ISkeletonAnimation animated)
    {
        var skeleton = m_skeletonA.Skeleton;

        skeleton.Skin.Clear();
        if (!m_shuffleShowHandsOnRightHand)
        {
            SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_tableLeftHandSkin));
            SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_tableRightHandSkin));
        }
        
        //No card on Left Hand - Empty Skeleton A bucket
        if (m_leftHandCardCount == 0)
        {            
            skeleton.SetSlotsToSetupPose();
            m_skeletonA.AnimationState.Apply(skeleton);
            return;
        }
        
        //Calculate the bucket index
        var leftIndex = Mathf.CeilToInt(m_settings.m_leftCardTopSkin.Length * Mathf.InverseLerp(0, m_cards.value.Count, m_leftHandCardCount));
        var rightCounterBucketIndex = Mathf.CeilToInt(m_settings.m_leftCardTopSkin.Length * Mathf.InverseLerp(0, m_cards.value.Count, m_toTransfer));

        //Deactivate Right hand attachments
        for (var i = m_settings.m_rightStackCardSkin.Length - leftIndex; i < m_settings.m_rightStackCardSkin.Length; i++)
        {            
            SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_rightStackCardSkin[i ]));
        }
        
        //Apply Skins
        for (var i = 0; i < m_settings.m_leftCardTopSkin.Length; i++)
        {
            var containsMarkedCard = false;
            for (var j = 0; j < m_markedCards.Count; j++)
            {
                if (m_markedCards[j].bucketIndex == i)
                {
                    containsMarkedCard = true;
                    break;
                }
            }
            
            
            if (containsMarkedCard )
            {                
                SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_leftCardInjogSkin[i ]));
            }
            else if(i <= leftIndex - 1 && i > leftIndex - rightCounterBucketIndex) //lower than 1
            {
                SkinUtilities.AddAttachments(skeleton.Skin,  skeleton.Data.FindSkin(m_settings.m_leftCardTopSkin[i ]));
            }
        }
            
        skeleton.SetSlotsToSetupPose();
        m_skeletonA.AnimationState.Apply(skeleton);
    }

    /// <summary>
    /// Rebuilds the receiving stack's skin from the right-hand count, adding plain stack skins from
    /// the bottom up.
    /// </summary>
    private void SkinStackBUpdate(ISkeletonAnimation animated)
    {
        var skeleton = m_skeletonB.Skeleton;

        skeleton.Skin.Clear();
        
        //No card on Right Hand - Empty Skeleton B bucket
        if (m_rightHandCardCount == 0)
        {
            skeleton.SetSlotsToSetupPose();
            m_skeletonB.AnimationState.Apply(skeleton);
            return;
        }
        
        //Show characters when in shuffle mode
        if (m_shuffleShowHandsOnRightHand)
        {
            SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_tableLeftHandSkin));
            SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_tableRightHandSkin));
        }
        
        //Calculate the bucket index
        var rightIndex = Mathf.CeilToInt(m_settings.m_rightStackCardSkin.Length * Mathf.InverseLerp(0, m_cards.value.Count, m_rightHandCardCount));
        rightIndex = (int)Mathf.Clamp(rightIndex, 0, m_settings.m_rightStackCardSkin.Length);
        
        for (var i = 0; i <= rightIndex; i++)
        {
            // rightIndex can equal the length after the clamp, and that last step is skipped.
            if(i < m_settings.m_rightStackCardSkin.Length)
                SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_rightStackCardSkin[(m_settings.m_rightStackCardSkin.Length - 1) - i]));
        }
        
        skeleton.SetSlotsToSetupPose();
        m_skeletonB.AnimationState.Apply(skeleton);
    }

    /// <summary>
    /// Main player scan: plays the entry, then scrubs the paused left spring track from input,
    /// marking cards into the right hand until the stack depth is reached, the player exits, or the
    /// scan nears the deck's end.
    /// </summary>
    private IEnumerator InteractionSequence()
    {
         //Show enter animation - leave on whatever last frame the hand settles on
        var leftTrack = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftEntryAnimation, false);
        var rightTrack = m_rightHandAnimState.SetAnimation(0, m_settings.m_rightEntryAnimation, false);

        // Update(0) applies the newly set tracks at once, so the first frame already shows the
        // entry pose.
        m_leftHand.Update(0);
        m_rightHand.Update(0);
        
        yield return new WaitForSpineAnimationComplete(leftTrack);
        yield return m_settings.techPhaseController.CompletedPhase("run");
        
        //Show start spring animation
        leftTrack = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftStartSpringAnimation, false);
        
        yield return new WaitForSpineAnimationComplete(leftTrack);
        
        //Set left track setup for input manipulation
        leftTrack = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftSpringAnimation, false);
        // Paused; the loop sets TrackTime as m_cardIndex × step to show each card.
        leftTrack.TimeScale = 0;

        //Calculate step process
        var step = leftTrack.AnimationEnd / m_cards.value.Count;

        var originalTouchPos = Vector2.zero;

        //Start sus system
        suspicionSystem.StartTiming();
        
        //Main interaction loop
        while (!m_shouldExitTechnique && m_markedCards.Count < m_stack.StackDepth &&
               !(m_cardIndex > m_cards.value.Count - 1 && m_lastChosenCardIndex > m_cards.value.Count - 1))
        {

            //Button input play
            if (!m_controllerInputDevice && m_cardMarkInteraction.isActive &&
                     m_cardMarkInteraction.hasReleasedAfterHavingBeenPressed)
            {
                // The first mark pushes the right hand forward; while it stays forward, further
                // marks skip that animation.
                if (!m_selectionState)
                {
                    m_selectionState = true;
                    rightTrack = m_rightHandAnimState.SetAnimation(0, m_settings.m_rightForwardAnimation, false);
                    rightTrack.TimeScale = 1;
                    yield return new WaitForSpineAnimationComplete(rightTrack);
                }

                //Mark current card index - this will also enable the player to return to this index
                MarkCard();

                m_cardIndex++;
                m_cards.value.cardIndex = m_cardIndex;
                m_cards.Raise();
                leftTrack.TrackTime = m_cardIndex * step;
                
                //Wrapping loop
                if (m_cardIndex >= m_cards.value.Count)
                {
                    m_cardIndex = m_lastChosenCardIndex;
                    m_cards.value.cardIndex = m_cardIndex;
                    m_cards.Raise();
                    leftTrack.TrackTime = m_cardIndex * step;
                    yield return new WaitForSeconds(m_settings.m_resetShuffleDelay);
                }

                m_cardMarkInteraction.Deactivate();
                yield return m_settings.techPhaseController.CompletedPhase("injog");
            }
            else if(m_controllerInputDevice && m_controllerValidatePress)
            {
                m_cardSelection = true;
                m_cardSelectionEnd = false;

                m_controllerValidatePress = false;
                
                m_cardMarkInteraction.Deactivate();
                
                if (m_cardIndex > 0)
                {
                    if (!m_chosenCardPositions.Contains(m_cardIndex))
                    {
                        if (!m_selectionState)
                        {
                            m_selectionState = true;
                            rightTrack = m_rightHandAnimState.SetAnimation(0, m_settings.m_rightForwardAnimation, false);
                            rightTrack.TimeScale = 1;
                            yield return new WaitForSpineAnimationComplete(rightTrack);
                        }
                        m_controllerCardSelecting = true;
                        
                        MarkCard();
                        
                        m_cardIndex++;
                        m_cards.value.cardIndex = m_cardIndex;
                        m_cards.Raise();
                        leftTrack.TrackTime = m_cardIndex * step;

                        // Reaching the second-last card ends the selection so the right hand will
                        // return.
                        if (m_cardIndex >= m_cards.value.Count - 1)
                        {
                            m_cardSelection = false;
                            m_cardSelectionEnd = true;
                        }
                        
                        yield return m_settings.techPhaseController.CompletedPhase("injog");

                    }
                }
                else if(m_cardIndex == 0)
                {
                    if (!m_chosenCardPositions.Contains(m_cardIndex))
                    {
                        if (!m_selectionState)
                        {
                            m_selectionState = true;
                            rightTrack = m_rightHandAnimState.SetAnimation(0, m_settings.m_rightForwardAnimation, false);
                            rightTrack.TimeScale = 1;
                            yield return new WaitForSpineAnimationComplete(rightTrack);
                        }
                        m_controllerCardSelecting = true;
                        
                        MarkCard();
                        
                        m_cardIndex++;
                        m_cards.value.cardIndex = m_cardIndex;
                        m_cards.Raise();
                        leftTrack.TrackTime = m_cardIndex * step;

                        yield return m_settings.techPhaseController.CompletedPhase("injog");
                    }
                }
            }

            // Returns the right hand when a selection ends: on gamepad from the end flag or an
            // index past the deck, in pointer mode as soon as the scan moves past the last mark. A
            // mark at 10 leaves index and last mark both at 11, and the next advance to 12
            // triggers the return.
            if ((m_controllerInputDevice && m_selectionState && 
                (m_cardSelectionEnd || m_cardSelection && m_cardIndex >= m_cards.value.Count)) 
                || (!m_controllerInputDevice && m_selectionState && m_cardIndex-m_lastChosenCardIndex > 0))
            {
                m_cardSelectionEnd = false;
                m_cardSelection = false;
                m_controllerCardSelecting = false;
                m_selectionState = false;
                
                rightTrack = m_rightHandAnimState.SetAnimation(0, m_settings.m_rightBackwardAnimation, false);
                rightTrack.TimeScale = 1;
                yield return new WaitForSpineAnimationComplete(rightTrack);
                
                rightTrack = m_rightHandAnimState.SetAnimation(0, m_settings.m_rightSpringAnimation, false);
                rightTrack.TimeScale = 0;

                yield return m_settings.techPhaseController.CompletedPhase("stack-group");
            }

            // Not pressed: the mark button becomes available, the swipe origin resets, and the
            // loop waits one frame.
            if (!m_inputPressed)
            {
                //Allow the cards to be placed in the job pile when touch input is done
                if (!m_cardMarkInteraction.isActive)
                    m_cardMarkInteraction.Activate(InteractionType.None, false, false);
                
                originalTouchPos = Vector2.zero;
                
                yield return null;
            }
            else//Input with finger pressed down (swipe)
            {   
                if (m_inputPressed)
                {
                    // Vector2.zero doubles as "origin not captured", so the first pressed frame
                    // records where the swipe began.
                    if (originalTouchPos == Vector2.zero && !m_controllerInputDevice)
                    {
                        originalTouchPos = m_inputPosition;
                    }

                    var rawSwipe = 0f;
                    
                    if (m_controllerInputDevice)
                    {
                        // East and west d-pad give fixed signed steps, and otherwise the stick's x
                        // is used directly.
                        rawSwipe = m_dpadEastButtonPress ? m_settings.m_dpadSpeedModifier : m_dpadWestButtonPress ? -m_settings.m_dpadSpeedModifier : m_inputPosition.x; 
                    }
                    else if(!m_controllerInputDevice)
                    {
                        rawSwipe = m_inputPosition.x - originalTouchPos.x;
                    }

                    //release card mark interaction if leave the top card zone
                    if ((m_controllerInputDevice && rawSwipe >= -0.15f) || (!m_controllerInputDevice && rawSwipe >= -25))
                    {
                        if(!m_cardMarkInteraction.isActive)
                            m_cardMarkInteraction.Activate(InteractionType.None, false, false);
                        
                        yield return null;
                        continue;
                    }
                    
                    if (m_cardMarkInteraction.isActive)
                        m_cardMarkInteraction.Deactivate();
                    
                        
                    //Get the wait time for next frame
                    var waitTime =  0f;

                    if (m_controllerInputDevice)
                    {
                        // Stick pushed left without the d-pad ends any selection in progress.
                        if (m_inputPosition.x < -0.15f &&
                            (!m_dpadEastButtonPress && !m_dpadWestButtonPress))
                        {
                            m_cardSelectionEnd = true;
                        }

                        var clampValue = Mathf.Abs(rawSwipe);
                        var clampXValue = Mathf.Abs(rawSwipe);

                        // While selecting, the selection curve sets the per-card delay, and
                        // otherwise the controller curve does.
                        if(m_cardSelection)
                            waitTime = m_settings.m_swipeSelectionCurveSpeed.Evaluate(clampValue);
                        else
                            waitTime = m_settings.m_swipeCurveSpeedController.Evaluate(clampXValue);
                        
                        
                    }
                    else if(!m_controllerInputDevice)
                    {
                        // Maps swipe distance linearly from the min to the max swipe delay; with
                        // min 0.2, max 0.02 and a trigger point of 200, a swipe of -100 gives 0.2
                        // - 0.5 × 0.18 = 0.11, and -200 or further gives 0.02.
                        rawSwipe = Mathf.Clamp(rawSwipe, -m_settings.m_inputMaxShuffleTriggerPoint, 0);
                        var invertedRange = (m_settings.m_minSwipeSpeed - m_settings.m_maxSwipeSpeed) / 100f;
                        var clampedRatio = Mathf.Abs(rawSwipe) / m_settings.m_inputMaxShuffleTriggerPoint * 100f * invertedRange;
                    
                        waitTime = m_settings.m_minSwipeSpeed - clampedRatio; 
                    }

                    //Wait longer if ace is coming up
                    var aceStickyIgnoreThreshold = (m_settings.m_minSwipeSpeed - m_settings.m_maxSwipeSpeed) * ( m_controllerInputDevice ? m_settings.m_aceStickyControllerIgnoreThreshold : m_settings.m_aceStickyIgnoreThreshold);
                    var speedHigherThanStickyForce = m_settings.m_minSwipeSpeed - aceStickyIgnoreThreshold > waitTime;
                    
                    //Force higher speed if ace is not apparent if moving faster than sticky ignore var
                    if (m_cardIndex < m_cards.value.Count - 1 && m_cards.value[m_cardIndex + 1].value == CardValue.Ace && !speedHigherThanStickyForce && waitTime < m_settings.m_aceShowTime)
                    {
                        waitTime = m_settings.m_aceShowTime;
                    }
                    
                    //Play the next card - we are using track manipulation for card dealing. So each frame we do card++time
                    if(m_controllerInputDevice)
                        m_cardSelectionEnd = true;

                    m_cardIndex++;
                    m_cards.value.cardIndex = m_cardIndex;
                    m_cards.Raise();
                    leftTrack.TrackTime = m_cardIndex * step;
                
                    //Wrapping loop
                    if (m_cardIndex >= m_cards.value.Count)
                    {
                        m_cardIndex = m_lastChosenCardIndex;
                        m_cards.value.cardIndex = m_cardIndex;
                        m_cards.Raise();
                        leftTrack.TrackTime = m_cardIndex * step;
                        yield return new WaitForSeconds(m_settings.m_resetShuffleDelay);
                    }
                    
                    //wait to next frame iterate
                    yield return new WaitForSeconds(waitTime);
                }

                //Check for exit condition
                if (m_lastChosenCardIndex + 1 >= m_cards.value.Count - 1)
                    break;
            }
        }

        EndScanning();
    }

    /// <summary>
    /// Records the current card as injogged: saves its index and bucket, sets its state and context
    /// card and refreshes the stack UI; a repeated index is ignored.
    /// </summary>
    private void MarkCard()
    {
        if (m_chosenCardPositions.Contains(m_cardIndex))
            return;
        
        // The scan later wraps back to the card right after this one.
        m_lastChosenCardIndex = m_cardIndex + 1;

        
        //get reference to marked card
        var markedCard = m_cards.value[m_cardIndex];
        
        //bucket index 
        var bucketIndex = Mathf.CeilToInt(m_settings.m_rightCardSkins.Length * Mathf.InverseLerp(0, m_cards.value.Count, m_cardIndex));
                
        //save the card indexes as injoggged
        m_chosenCardPositions.Add(m_cardIndex);
        m_markedCards.Add(new StackedCard(m_cardIndex, bucketIndex, markedCard));

        
        // The first seven marks are stored as tracked and injogged, and every mark from the eighth
        // on as injogged only.
        if (m_chosenCardPositions.Count > 7 )
        {
            m_cards.value[m_cardIndex].SetState(CardState.Injog);
        }
        else
        {
            m_cards.value[m_cardIndex].SetState(CardState.TrackedAndInjog);
        }
        m_settings.m_contextCard.value = m_cards.value[m_cardIndex];
        m_handStackUI.RefreshWithInjoggedCards(m_cards, false);
    }

    /// <summary>
    /// Finishes scanning: stops input and timing, sets the failure flag if the cards don't satisfy
    /// the constraint, and starts the second part.
    /// </summary>
    private void EndScanning()
    {
        //prevent continuing to end
        m_endSequence = true;
        preventRightButtonDisplayVar.value = true;
        
        //Clear the UI
        m_cardMarkInteraction.Deactivate();
    
        // Stops the recorded scan coroutine and clears the handle.
        if (m_mainCoroutine != null)
            StopCoroutine(m_mainCoroutine);

        m_mainCoroutine = null;
        
        m_uiDeckDisplay.fadeAces = false;
        // Outside preview the deck display is rebuilt without ace fading.
        if(!m_previewMode)
            m_uiDeckDisplay.SetupDisplay(m_cards, true, false);

        suspicionSystem.StopTiming();

        // Failure is only set, never cleared, and only when a constraint and failure variable
        // exist.
        if (m_stack != null && !m_stack.IsSatisfiedBy(m_cards) && failedTechniqueVar != null &&
            !failedTechniqueVar.value)
        {
            failedTechniqueVar.value = true;
        }
        
        //Start second part
        StartCoroutine(ContinueIntoSecondPart());
    }

    /// <summary>
    /// Second part: returns the right hand if needed, swaps to the stack skeletons and plays five
    /// drops, each moving cards from skeleton A to B and reordering the deck through ShufflePack.
    /// </summary>
    private IEnumerator ContinueIntoSecondPart()
    {
        //First Part is complete wait for tutorial to let player know that they can hit the shuffle button
        yield return m_settings.techPhaseController.CompletedPhase("scanning");
        
        //reset deal animation
        if (m_selectionState)
        {
            m_selectionState = false;
            var trackEntry = m_rightHandAnimState.SetAnimation(0, m_settings.m_rightBackwardAnimation, false);
            trackEntry.TimeScale = 1;
            yield return new WaitForSpineAnimationComplete(trackEntry);
        }

        //Reset right hand and left hand normal update skin
        m_rightHand.UpdateComplete -= SkinRightUpdate;  
        m_leftHand.UpdateComplete -= SkinLeftUpdate;
        
        //Pre setup
        m_firstPartGameObject.SetActive(false);
        m_secondPartGameObject.SetActive(true);

        // With more than 46 marks, the 12 earliest are dropped before the shuffle.
        if (m_markedCards.Count > 46)
        {
            for (int i = 0; i < 12; i++)
            {
                m_markedCards.RemoveAt(0);
            }
        }
        
        //Set the skins in both stack
        m_skeletonA.Skeleton.SetSkin(new Skin("stackADisplay"));
        m_skeletonA.UpdateComplete += SkinStackAUpdate;
        
        m_skeletonB.Skeleton.SetSkin(new Skin("stackBDisplay"));
        m_skeletonB.UpdateComplete += SkinStackBUpdate;
        
        //Start shuffle
        m_skeletonB.AnimationState.SetAnimation(0, m_settings.m_shuffleBottomDeckAnim, true);

        var track = m_skeletonA.AnimationState.SetAnimation(0, m_settings.m_shuffleDropStartAnim, false);
        yield return new WaitForSpineAnimationComplete(track);

        yield return m_settings.techPhaseController.CompletedPhase("start-shuffle");
        
        //Start Shuffle Sequence - Is three iterations for the left hand/top stack
        
        //Shuffle cards - the unmarked cards are split into fifths for each drop
        var trunkatedCount = (((m_cards.value.Count)  - (m_markedCards.Count)));
        m_toTransfer = trunkatedCount / 5;

        // Tracking survives only for cards that were tracked and injogged; every other state,
        // including Injog, resets to None.
        for (int i = 0; i < m_cards.value.Count; i++)
        {
            if (m_cards.value[i].cardState == CardState.TrackedAndInjog)
                m_cards.value[i].SetState(CardState.Tracked);
            else
                m_cards.value[i].SetState(CardState.None);
        }
        
        track = m_skeletonA.AnimationState.SetAnimation(0, m_settings.m_shuffleDropAnim,  false);
        
        // The left count drops as the animation starts, but the right count only rises at the
        // transfer event, so the cards leave A before they appear on B.
        m_leftHandCardCount -=  (m_toTransfer + m_markedCards.Count);
        
        // Created before waiting on the event so its completion listener is in place, then yielded
        // once the transfer has been applied.
        var shuffleDropCompleted = new WaitForSpineAnimationComplete(track);
        yield return new WaitForSpineEvent(m_skeletonA,m_settings.m_transferDownEvent);

        m_rightHandCardCount += m_toTransfer + m_markedCards.Count;

        // The marked cards' original indices go to ShufflePack with the first drop, and the marks
        // are then cleared, so later skins show no injogs.
        var sortIndices = new List<int>();
        foreach (var markedCard in m_markedCards)
        {
            sortIndices.Add(markedCard.cardIndex);
        }
        m_markedCards.Clear();

        m_cards.value.ShufflePack(this.m_rightHandCardCount,m_toTransfer,sortIndices);
        m_cards.value.cardIndex = this.m_rightHandCardCount;
        m_cards.Raise();

        yield return shuffleDropCompleted;
        
        //RunAnimation regular shuffle 3 times
        for (var i = 0; i < 3; i++)
        {
            track = m_skeletonA.AnimationState.SetAnimation(0, m_settings.m_shuffleDropAnim,  false);
            m_leftHandCardCount -= m_toTransfer;

            var shuffleDropComplete = new WaitForSpineAnimationComplete(track);
            yield return new WaitForSpineEvent(m_skeletonA,m_settings.m_transferDownEvent);

            m_rightHandCardCount += m_toTransfer;
            
            m_cards.value.ShufflePack(this.m_rightHandCardCount,m_toTransfer,null);
            m_cards.value.cardIndex = this.m_rightHandCardCount;
            m_cards.Raise();
            
            yield return shuffleDropComplete;
        }
        
        //Last Animation
        track = m_skeletonA.AnimationState.SetAnimation(0, m_settings.m_shuffleDropLastAnim,  false);
        var finalTransferComplete = new WaitForSpineAnimationComplete(track);
        yield return new WaitForSpineEvent(m_skeletonA,m_settings.m_transferDownEvent);
        
        // The last drop moves whatever remains, so the right hand ends with the full deck (52 in
        // the example).
        m_rightHandCardCount += m_leftHandCardCount;
        m_leftHandCardCount = 0;
        
        m_cards.value.ShufflePack(this.m_rightHandCardCount,m_toTransfer,null);
        m_cards.value.cardIndex = this.m_rightHandCardCount;
        m_cards.Raise();
        
        yield return finalTransferComplete;

        //Show characters
        m_shuffleShowHandsOnRightHand = true;

        //Square up animation
        track = m_skeletonB.AnimationState.SetAnimation(0, m_settings.m_shuffleSquareDeckAnim, false);
        yield return new WaitForSpineAnimationComplete(track);

        yield return m_settings.techPhaseController.CompletedPhase("end");

        // Disabling the component runs _OnDisable, which unsubscribes the input handlers.
        enabled = false;
    }
    
    /// <summary>
    /// Exit only sets the flag that the scan loop reads at its next check, while reset restarts
    /// scanning at once.
    /// </summary>
    public void OnEventRaised(GameEvent raisedEvent)
    {
        if (raisedEvent == m_settings.m_exitTechnique)
        {
            preventRightButtonDisplayVar.value = true;
            m_shouldExitTechnique = true;
        }
        else if (raisedEvent == m_settings.m_resetTechnique)
        {
            ResetTechnique();
        }
    }

    /// <summary>
    /// A marked card as recorded at marking time: its deck position, its right-hand bucket and the
    /// card itself.
    /// </summary>
    public struct StackedCard
    {
        public int cardIndex;
        public int bucketIndex;
        public Card card;

        public StackedCard(int ci, int bi, Card c)
        {
            this.cardIndex = ci;
            this.bucketIndex = bi;
            this.card = c;
        }
    }
}
