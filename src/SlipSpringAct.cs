/*
 * Runs an interactive card technique in which two Spine hand skeletons show a deck that the player
 * steps through one card at a time. The player swipes left with a pointer, or pushes left on a
 * stick or d-pad, to advance, and marks cards that are later moved to the back of the deck until
 * the stack constraints are met. Input callbacks only write fields, and the InteractionSequence
 * coroutine polls those fields every frame. Per-frame skin handlers redraw the card images on both
 * hands from the current index. Exit and reset events arrive through OnEventRaised, and
 * EndSequence finishes the deck, plays the exit animations and disables the component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class SlipSpringAct : Technique, IGameEventListener
{
    public override string TechniqueName
    {
        get
        {
            return "SlipString";
        }
    }
    
    /// <summary>
    /// Write-only; Run reads it to choose between the looping PreviewDisplay and the real
    /// InteractionSequence.
    /// </summary>
    public bool PreviewMode
    {
        set
        {
            m_previewMode = value;
        }
    }

    /// <summary>
    /// Write-only; Run copies it into the settings' carriage-scene variable, and _OnDisable resets
    /// that variable to false.
    /// </summary>
    public bool CarriageScene
    {
        set
        {
            m_carriageScene = value;
        }
    }

    /// <summary>
    /// Holds the animation names, skin names, timing curves, thresholds, test deck and phase
    /// controller that the rest of the class reads; the inspector button calls DebugRun.
    /// </summary>
    [SerializeField]
    [InspectorButton("DebugRun", typeof(SlipSpringAct), false, null, false, null)]
    private SlipSpringSettings m_settings;
	
    /// <summary>
    /// While true, Update keeps the right button hidden and OnEventRaised ignores exit and reset
    /// events.
    /// </summary>
    [SerializeField]
    private BoolVar m_dialogueShowing;

    [Space]
    [Header("Skeletons")]
    [SerializeField]
    private SkeletonAnimation m_leftHand;
    [SerializeField]
    private SkeletonAnimation m_rightHand;

    [Header("Interactions")]
    [SerializeField]
    private Interaction m_cardMarkInteraction;

    [SerializeField]
    private UICardDeckDisplay m_uiDeckDisplay;

    /// <summary>
    /// When true, Run skips the deck display and the constraint UI and starts PreviewDisplay
    /// instead of InteractionSequence.
    /// </summary>
    [SerializeField]
    private bool m_previewMode;
    
    [SerializeField]
    private bool m_carriageScene;

    /// <summary>
    /// The deck being worked. Its cardIndex is kept equal to m_cardIndex, and Raise is called after
    /// each change so listeners see the new position.
    /// </summary>
    private CardsVar m_cards;
    
    private int m_stackCount;
    /// <summary>
    /// Set once in _OnEnable from the active scheme. It chooses which callbacks are subscribed and
    /// which input branch InteractionSequence takes, and _OnDisable relies on the same value to
    /// unsubscribe the matching set.
    /// </summary>
    private bool m_controllerInputDevice;
    /// <summary>
    /// Position of the card currently at the front of the left hand, from 0 to the deck count.
    /// Whenever it reaches the count it is put back to 0, either directly or by the regroup step.
    /// </summary>
    private int m_cardIndex;
    /// <summary>
    /// Deck positions marked since the last regroup. They stop a position from being marked twice,
    /// and a non-empty list is required before a regroup happens.
    /// </summary>
    private List<int> m_chosenCardPositions;
    /// <summary>
    /// The Card objects at those positions, in marking order; they are passed to
    /// MoveSelectedCardsToBack and used to build the preview deck in MarkCard.
    /// </summary>
    private List<Card> m_chosenCards;
    /// <summary>
    /// Index of the most recent mark. With pointer input, a gap of more than one between it and
    /// m_cardIndex triggers a regroup.
    /// </summary>
    private int m_lastChosenCardIndex;
    /// <summary>
    /// True only while the switch animation plays after a regroup; SkinRightUpdate uses it to pick
    /// the end-selection skin.
    /// </summary>
    private bool m_playingShuffleAnimation;
    /// <summary>
    /// Set by EndInteraction so that Update stops clearing the right-button hide flag once the end
    /// sequence has begun.
    /// </summary>
    private bool m_endSequence;
    /// <summary>
    /// Set when a gamepad validate press marks a card. It selects the selection speed curve and
    /// lets a regroup fire when the index reaches the end of the deck.
    /// </summary>
    private bool m_cardSelection;
    /// <summary>
    /// Requests a regroup of the marked cards on the next check in InteractionSequence; the regroup
    /// clears it again.
    /// </summary>
    private bool m_cardSelectionEnd;
    private bool m_controllerCardSelecting;
	
    /// <summary>
    /// The goal of the technique. InteractionSequence ends once it is satisfied by Tracked cards,
    /// and its StackDepth bounds ClearCardStateBeyondDeal.
    /// </summary>
    private StackConstraints m_stackConstraints;
    private Skin m_leftSkin;
    private Skin m_rightSkin;
    /// <summary>
    /// Only element 0 of these slot and attachment name arrays is read; it names the attachment
    /// whose card image the skin handlers replace.
    /// </summary>
    private readonly string[] m_slotLeftName = new[] { "BottomCard" };
    private readonly string[] m_attachmentLeftName = new[] { "cardblank" };
    private readonly string[] m_slotRightName = new[] { "Cards 49-52" };
    private readonly string[] m_attachmentRightName = new[] { "cardblank" };
    /// <summary>
    /// Set while the skin handlers added in _OnEnable are attached, so Run removes them before
    /// adding them again and each hand keeps a single handler.
    /// </summary>
    private bool m_skinSetup;

    private GameplayInputActions m_inputActions;
    /// <summary>
    /// For pointer input this is compared with a captured start position. For gamepad input its x
    /// value is read directly, against the dead zone of -0.15.
    /// </summary>
    private Vector2 m_inputPosition;
    /// <summary>
    /// For gamepad input this is set true in _OnEnable, and only the pointer callbacks ever change
    /// it, so the loop treats a gamepad as permanently pressed and reads the stick every frame.
    /// </summary>
    private bool m_inputPressed;
    private bool m_controllerValidatePress;

    /// <summary>
    /// Kept so that ResetTechnique and EndSequence can stop the running interaction loop before
    /// starting another one or finishing.
    /// </summary>
    private Coroutine m_interactionCoroutine;

    [SerializeField]
    private HandStackUIController handStackUI;
    [SerializeField]
    private bool m_skipHandStackUIConstraintAnimation;

    [Header("Limbo Settings")]
    [SerializeField]
    private bool m_limboVersion;

    /// <summary>
    /// Set on performed and cleared on canceled. Only the east and west flags are read, where they
    /// override the stick value in InteractionSequence.
    /// </summary>
    private bool m_dpadNorthButtonPress;
    private bool m_dpadSouthButtonPress;
    private bool m_dpadWestButtonPress;
    private bool m_dpadEastButtonPress;

    private Spine.AnimationState m_leftHandAnimState
    {
        get
        {
            return m_leftHand.AnimationState;
        }
    }

    private Spine.AnimationState m_rightHandAnimState
    {
        get
        {
            return m_rightHand.AnimationState;
        }
    }

    /// <summary>
    /// In limbo mode every card except the limbo card is drawn with its skull image, the deck
    /// display does not fade aces, and the ace pause rule watches for the limbo card instead.
    /// </summary>
    public bool LimboVersion
    {
        get
        {
            return m_limboVersion;
        }
        set
        {
            m_limboVersion = value;
        }
    }

    /// <summary>
    /// Passed on to the constraint UI by Run; ResetTechnique always passes false instead.
    /// </summary>
    public bool SkipHandStackUIConstraintAnimation
    {
        get
        {
            return m_skipHandStackUIConstraintAnimation;
        }
        set
        {
            m_skipHandStackUIConstraintAnimation = value;
        }
    }
    
    /// <summary>
    /// Refills the settings' test deck and runs the technique against a HandOfKindConstraint built
    /// from aces of all suits; the inspector button on m_settings calls it.
    /// </summary>
    private void DebugRun()
    {
        m_settings.m_testDeck.value.FreshDeck(true);
        
        var constraint = new CardConstraint(CardValue.Ace, Suit.All);

        Run(m_settings.m_testDeck, new HandOfKindConstraint(5, 1, 2, constraint));
    }

    /// <summary>
    /// Registers for the exit and reset events, fixes the input scheme for this enable, and
    /// subscribes only the callbacks that match that scheme. It then replaces both hands' skins
    /// with empty display skins that the UpdateComplete handlers refill on every update, and starts
    /// the entry animations.
    /// </summary>
    protected override void _OnEnable()
    {
        m_settings.exitTechnique.RegisterListener(this);
        m_settings.m_resetTechnique.RegisterListener(this);

        // A gamepad has no press action here, so the pressed flag is set up front and the loop
        // goes straight to reading the stick.
        if(InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad)
        {
            m_controllerInputDevice = true;
            m_inputPressed = true;
        }  
        else
        {
            m_controllerInputDevice = false;
        }

        // Both maps are registered whatever the scheme, but only one scheme's callbacks are
        // attached below.
        InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());
        
        if(!m_controllerInputDevice)
        {
            m_inputActions.Pointer.PointerInteraction.performed += OnPointerInteractionPerformed;
            m_inputActions.Pointer.PointerPress.started += OnPointerPressStarted;
            m_inputActions.Pointer.PointerPress.canceled += OnPointerPressCanceled;
        }
        else if(m_controllerInputDevice)
        {
            m_inputActions.Pointer.PointerInteractionController.performed += OnPointerInteractionPerformed;
            m_inputActions.Pointer.ValidateBinding.started += OnValidateBindingStarted;
            m_inputActions.Pointer.ValidateBinding.canceled += OnValidateBindingCanceled;

            m_inputActions.DPad.Up.performed += OnDpadNorthBindingStarted;
            m_inputActions.DPad.Down.performed += OnDpadSouthBindingStarted;
            m_inputActions.DPad.Left.performed += OnDpadWestBindingStarted;
            m_inputActions.DPad.Right.performed += OnDpadEastBindingStarted;

            m_inputActions.DPad.Up.canceled += OnDpadNorthBindingCanceled;
            m_inputActions.DPad.Down.canceled += OnDpadSouthBindingCanceled;
            m_inputActions.DPad.Left.canceled += OnDpadWestBindingCanceled;
            m_inputActions.DPad.Right.canceled += OnDpadEastBindingCanceled;
        }

        preventRightButtonDisplayVar.value = true;
        
        m_skinSetup = true;
        m_leftSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_leftHand.Skeleton);
        m_rightSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_rightHand.Skeleton);

        // A new empty skin is set so the handlers can rebuild it each update from the character
        // skin plus the settings' skins without changing either of those.
        m_rightHand.Skeleton.SetSkin(new Skin("displaySkin"));
        m_rightHand.UpdateComplete += SkinRightUpdate;

        m_leftHand.Skeleton.SetSkin(new Skin("displaySkin"));
        m_leftHand.UpdateComplete += SkinLeftUpdate;

        m_leftHandAnimState.SetAnimation(0, m_settings.m_leftEntryAnimation, false);
        m_rightHandAnimState.SetAnimation(0, m_settings.m_rightEntryAnimation, false);
    }

    /// <summary>
    /// Undoes _OnEnable. The unsubscription branch depends on m_controllerInputDevice, which must
    /// not have changed since enable or the callbacks attached then would stay attached.
    /// </summary>
    protected override void _OnDisable()
    {
        m_settings.m_carriageScene.value = false;
        
        m_settings.exitTechnique.UnregisterListener(this, false);
        m_settings.m_resetTechnique.UnregisterListener(this, false);

        m_skinSetup = false;
        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());

        if(!m_controllerInputDevice)
        {
            m_inputActions.Pointer.PointerInteraction.performed -= OnPointerInteractionPerformed;
            m_inputActions.Pointer.PointerPress.started -= OnPointerPressStarted;
            m_inputActions.Pointer.PointerPress.canceled -= OnPointerPressCanceled;
        }
        else if(m_controllerInputDevice)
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
    }
    
    /// <summary>
    /// Caches the gameplay input actions that _OnEnable and _OnDisable subscribe to and unsubscribe
    /// from.
    /// </summary>
    private void Awake()
    {
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    /// <summary>
    /// Stores the raw Vector2 from whichever binding is attached: a pointer position for mouse or
    /// touch, or the controller action's value for gamepads.
    /// </summary>
    private void OnPointerInteractionPerformed(InputAction.CallbackContext ctx)
    {
        m_inputPosition = ctx.ReadValue<Vector2>();
    }

    /// <summary>
    /// Stays true until the press is canceled, so the loop keeps measuring a swipe for as long as
    /// the pointer is held down.
    /// </summary>
    private void OnPointerPressStarted(InputAction.CallbackContext ctx)
    {
        m_inputPressed = ctx.ReadValueAsButton();
    }

    private void OnPointerPressCanceled(InputAction.CallbackContext ctx)
    {
        m_inputPressed = false;
    }

    /// <summary>
    /// InteractionSequence resets this to false as soon as it acts on it, so one press marks at
    /// most one card.
    /// </summary>
    private void OnValidateBindingStarted(InputAction.CallbackContext ctx)
    {
        m_controllerValidatePress = ctx.ReadValueAsButton();
    }

    private void OnValidateBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_controllerValidatePress = false;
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

    /// <summary>
    /// Starts or restarts the technique. It enables the component, stops every running coroutine,
    /// and resets the indices, selection flags, card lists and context card. It then either loops
    /// PreviewDisplay or sets up the deck display and the constraint UI and starts
    /// InteractionSequence.
    /// </summary>
    public void Run(CardsVar deck, StackConstraints stackConstraints)
    {
        enabled = true;
        // Prevents an earlier interaction or preview coroutine from running alongside the new one
        // on the same fields.
        StopAllCoroutines();
        
        m_cards = deck;
        m_stackCount = 0;
        m_stackConstraints = stackConstraints;

        m_settings.m_carriageScene.value = m_carriageScene;
        m_settings.m_contextCard.value = null;
        
        m_cardIndex = 0;
        m_cards.value.cardIndex = m_cardIndex;
        m_cards.Raise();

        m_lastChosenCardIndex = 0;
        m_cardSelection = false;
        m_cardSelectionEnd = false;
        m_controllerCardSelecting = false;

        m_endSequence = false;
        
        if(!m_previewMode)
        {
            // Aces are faded in the normal version only; in the limbo version they are not.
            m_uiDeckDisplay.fadeAces = !LimboVersion;
            m_uiDeckDisplay.SetupDisplay(m_cards, true, LimboVersion);
        }

        m_cardMarkInteraction.Deactivate();
        ButtonPromptUIManager.Hide();

        m_chosenCardPositions = new List<int>();
        m_chosenCards = new List<Card>();

        // Initialisation
        if(m_skinSetup)
        {
            // Removes the handlers first so a second Run does not leave two copies firing on each
            // update.
            m_rightHand.UpdateComplete -= SkinRightUpdate;
            m_leftHand.UpdateComplete -= SkinLeftUpdate;
        }
        m_leftSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_leftHand.Skeleton);
        m_rightSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_rightHand.Skeleton);

        m_rightHand.Skeleton.SetSkin(new Skin("displaySkin"));
        m_rightHand.UpdateComplete += SkinRightUpdate;

        m_leftHand.Skeleton.SetSkin(new Skin("displaySkin"));
        m_leftHand.UpdateComplete += SkinLeftUpdate;

        // Preview mode keeps the right button hidden; a real run shows it.
        preventRightButtonDisplayVar.value = m_previewMode;

        if(!m_previewMode)
        {
            // Runs the constraints ui out of Technique based on setting on technique.
            var skipStackUiConstraintAnimation = SkipHandStackUIConstraintAnimation;
            handStackUI.gameObject.SetActive(true);
            handStackUI.Initialise(m_stackConstraints, false, ConstraintDisplayMode.Normal, LimboVersion, FocussedPlayer.None, HandStackUIController.FocusType.Tint, true, skipStackUiConstraintAnimation);

            // Start Interaction
            m_interactionCoroutine = StartCoroutine(InteractionSequence());
        }      
        else
        {
            // The preview has no constraint UI, and its coroutine is not stored because only
            // StopAllCoroutines in Run ends it.
            handStackUI.gameObject.SetActive(false);
            StartCoroutine(PreviewDisplay());
        }
    }

    /// <summary>
    /// Answers the reset event. It clears every card's state, shuffles the deck, rewinds to index
    /// 0, drops the marks, stops the current loop and starts a fresh InteractionSequence with the
    /// UI set up again. The entry animation plays again because the new loop begins with it.
    /// </summary>
    public void ResetTechnique()
    {
        preventRightButtonDisplayVar.value = false;
        for(int i = 0; i < m_cards.value.Count; i++)
        {
            m_cards.value[i, false].SetState(CardState.None);
        }
        m_cards.value.Shuffle();
        m_cardIndex = 0;
        m_cards.value.cardIndex = m_cardIndex;
        m_cards.Raise();

        m_lastChosenCardIndex = 0;
        m_cardSelection = false;
        m_cardSelectionEnd = false;
        m_controllerCardSelecting = false;

        m_cardMarkInteraction.Deactivate();

        m_chosenCardPositions = new List<int>();
        m_chosenCards = new List<Card>();

        // Stopping the old loop first keeps two loops from advancing the same index at once.
        if(m_interactionCoroutine != null)
        {
            StopCoroutine(m_interactionCoroutine);
        }

        // Passes false where Run passes SkipHandStackUIConstraintAnimation.
        handStackUI.Initialise(m_stackConstraints, false, ConstraintDisplayMode.Normal, LimboVersion, FocussedPlayer.None, HandStackUIController.FocusType.Tint, true, false);
        m_uiDeckDisplay.fadeAces = !LimboVersion;
        m_uiDeckDisplay.SetupDisplay(m_cards, true, LimboVersion);
        
        // Start Interaction
        m_interactionCoroutine = StartCoroutine(InteractionSequence());
    }

	/// <summary>
	/// Runs after every left-hand skeleton update. It rebuilds the display skin from the character
	/// skin and the left hand skin, then points the bottom card attachment at the atlas region of
	/// the card at m_cardIndex.
	/// </summary>
	private void SkinLeftUpdate(ISkeletonAnimation animated)
    {
        Skeleton skeleton = m_leftHand.Skeleton;

        skeleton.Skin.Clear();

        skeleton.Skin.AddAttachments(m_leftSkin);
        skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_leftHandSkin));
        // An index at or past the last card, which includes any index on an empty deck, leaves the
        // attachment image unchanged.
        if(m_cardIndex <= m_cards.value.Count - 1)
        {
            Attachment attachment = skeleton.Skin.GetAttachment(m_slotLeftName[0], m_attachmentLeftName[0], skeleton);
            // In limbo mode every card other than the limbo card takes its skull region; otherwise
            // the card's normal region is used.
            AtlasRegion region = m_limboVersion && m_cards.value[m_cardIndex, false] != m_settings.m_limboCard.value ? CardAtlasRegions.instance.GetSkullCard(m_cards.value[m_cardIndex, false]) : CardAtlasRegions.instance[m_cards.value[m_cardIndex, false]];
            attachment.SetRegion(region, true);
        }
        // Resetting the slots makes them pick up the rebuilt skin's attachments, and applying the
        // animation state again restores the animated slot values for this frame.
        skeleton.SetSlotsToSetupPose();
        m_leftHandAnimState.Apply(skeleton);
    }

    /// <summary>
    /// Runs after every right-hand skeleton update and draws the pile of cards already passed. It
    /// picks one selection skin, then adds either the empty skin at index 0 or a number of
    /// card-layer skins that grows with progress, and textures the top card from deck position 0.
    /// </summary>
    private void SkinRightUpdate(ISkeletonAnimation animated)
    {
        Skeleton skeleton = m_rightHand.Skeleton;

        // Find amount of cards to linger in background

        int showFrontSkin = Mathf.CeilToInt(m_settings.m_rightCardSkins.Length * Mathf.InverseLerp(0, m_cards.value.Count, m_cardIndex));

        skeleton.Skin.Clear();

        skeleton.Skin.AddAttachments(m_rightSkin);

        // Marked cards take precedence over the shuffle state. The regroup clears the marks before
        // the switch animation starts, so the end-selection skin shows during that animation.
        if(m_chosenCardPositions.Count > 0)
        {
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightStartSelectionSkin));
        }
        else if(m_playingShuffleAnimation)
        {
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightEndSelectionSkin));
        }
        else
        {
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightNoSelectionSkin));
        }

        if(m_cardIndex == 0)
        {
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightEmptySkin));
        }
        else
        {
            // The layer count is ceil(skin count × index / deck count), taken from the end of the
            // array backwards. With 5 skins and 52 cards, index 1 gives ceil(0.096) = 1, index 13
            // gives ceil(1.25) = 2 and index 52 gives 5.
            for(int i = 0; i < showFrontSkin; i++)
            {
                skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightCardSkins[m_settings.m_rightCardSkins.Length - 1 - i]));
            }

            Attachment attachment = skeleton.Skin.GetAttachment(m_slotRightName[0], m_attachmentRightName[0], skeleton);
            // Textures from deck position 0 rather than from m_cardIndex, using the same limbo and
            // skull rule as the left hand.
            AtlasRegion region = m_limboVersion && m_cards.value[0, false] != m_settings.m_limboCard.value ? CardAtlasRegions.instance.GetSkullCard(m_cards.value[0, false]) : CardAtlasRegions.instance[m_cards.value[0, false]];
            attachment.SetRegion(region, true);
        }
        skeleton.SetSlotsToSetupPose();
        m_rightHandAnimState.Apply(skeleton);
    }

    /// <summary>
    /// Keeps the right button hidden while dialogue is on screen, and shows it again once dialogue
    /// closes unless the end sequence has started. Each branch returns after one change.
    /// </summary>
    private void Update()
    {
        if(m_dialogueShowing.value == true && preventRightButtonDisplayVar.value == false)
        {
            preventRightButtonDisplayVar.value = true;
            return;
        }
        if(m_dialogueShowing.value == false && preventRightButtonDisplayVar.value == true && m_endSequence == false)
        {
            preventRightButtonDisplayVar.value = false;
            return;
        } 
    }
    
	/// <summary>
	/// Loops without input and never finishes. After the entry and start-spring animations it
	/// freezes the spring animation and moves it forward one card every 0.25 seconds, holding for
	/// the reset delay each time it wraps from the end of the deck back to 0.
	/// </summary>
	private IEnumerator PreviewDisplay()
    {
        TrackEntry leftTrack = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftEntryAnimation, false);
        TrackEntry rightTrack = m_rightHandAnimState.SetAnimation(0, m_settings.m_rightEntryAnimation, false);
        // Updating by zero applies the new animations and runs the skin handlers at once, rather
        // than waiting for the next frame.
        m_leftHand.Update(0f);
        m_rightHand.Update(0f);
        yield return new WaitForSpineAnimationComplete(leftTrack, false);

        leftTrack = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftStartSpringAnimation, false);
        yield return new WaitForSpineAnimationComplete(leftTrack, false);

        leftTrack = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftSpringAnimation, false);
        // A time scale of zero freezes the track, and its time is then set by hand. For example, a
        // 2 s animation over 52 cards gives a step of about 0.038 s, so index 26 sits at 1 s.
        leftTrack.TimeScale = 0f;

        float step = leftTrack.AnimationEnd / m_cards.value.Count;
        while(true)
        {
            m_cardIndex++;
            m_cards.value.cardIndex = m_cardIndex;
            m_cards.Raise();

            leftTrack.TrackTime = m_cardIndex * step;

            if(m_cardIndex >= m_cards.value.Count)
            {
                m_cardIndex = 0;
                m_cards.value.cardIndex = m_cardIndex;
                m_cards.Raise();
                leftTrack.TrackTime = m_cardIndex * step;

                yield return new WaitForSeconds(m_settings.m_resetShuffleDelay);

            }
            yield return new WaitForSeconds(0.25f);
        }
    }

    /// <summary>
    /// Main interaction loop. It plays the entry animation, waits for the "run" phase, then freezes
    /// the spring animation and steps it by hand. On each pass it ends if the constraints hold,
    /// handles a mark, regroups marked cards when a selection is finished, and reads horizontal
    /// input; a leftward push beyond the dead zone advances one card and then waits a time taken
    /// from a curve.
    /// </summary>
    private IEnumerator InteractionSequence()
    {
        TrackEntry leftTrack = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftEntryAnimation, false);
        TrackEntry rightTrack = m_rightHandAnimState.SetAnimation(0, m_settings.m_rightEntryAnimation, false);
        m_leftHand.Update(0f);
        m_rightHand.Update(0f);
        yield return new WaitForSpineAnimationComplete(leftTrack, false);

        yield return m_settings.techPhaseController.CompletedPhase("run");

        leftTrack = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftStartSpringAnimation, false);
        yield return new WaitForSpineAnimationComplete(leftTrack, false);

        leftTrack = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftSpringAnimation, false);
        leftTrack.TimeScale = 0f;

        float step = leftTrack.AnimationEnd / m_cards.value.Count;

        Vector2 originalTouchPos = Vector2.zero;

        // EndSequence stops this timing.
        suspicionSystem.StartTiming();
        while(true)
        {
            // Checked at the top of every pass, so a regroup that satisfies the constraints ends
            // the interaction on the following pass.
            if(m_stackConstraints.IsSatisfiedBy(m_cards, CardState.Tracked, true))
            {
                EndInteraction();
                break;
            }

            // Pointer marking needs the card-mark interaction to be active and to have been
            // pressed and then released; the current card is marked and the index moves on by one.
            if(!m_controllerInputDevice && m_cardMarkInteraction.isActive && m_cardMarkInteraction.hasReleasedAfterHavingBeenPressed)
            {
                MarkCard();

                m_cardIndex++;
                m_cards.value.cardIndex = m_cardIndex;
                m_cards.Raise();

                leftTrack.TrackTime = m_cardIndex * step;

                // At the end of the deck the selection is flagged as finished so the regroup check
                // below fires, then the index wraps to 0.
                if(m_cardIndex >= m_cards.value.Count)
                {
                    // Set control to false
                    m_cardSelectionEnd = true;

                    m_cardIndex = 0;
                    m_cards.value.cardIndex = m_cardIndex;
                    m_cards.Raise();
                    leftTrack.TrackTime = m_cardIndex * step;

                    yield return new WaitForSeconds(m_settings.m_resetShuffleDelay);
                    yield return m_settings.techPhaseController.CompletedPhase("deck-end");
                }

                m_cardMarkInteraction.Deactivate();

                // Card Was Marked
                yield return m_settings.techPhaseController.CompletedPhase("mark-card");
            }
            else if(m_controllerInputDevice && m_controllerValidatePress)
            {
                //Mark Cards: 
                m_cardSelection = true;
                m_cardSelectionEnd = false;
                // Consumed here so that a held button marks only once.
                m_controllerValidatePress = false;
                m_cardMarkInteraction.Deactivate();

                // If card isn't chosen yet, add card to m_selection
                if(!m_chosenCardPositions.Contains(m_cardIndex))
                {
                    // A position that is already marked is skipped, so pressing again there only
                    // sets the flags above.
                    m_controllerCardSelecting = true;
                    MarkCard();

                    m_cardIndex++;
                    m_cards.value.cardIndex = m_cardIndex;
                    m_cards.Raise();

                    leftTrack.TrackTime = m_cardIndex * step;

                    // There is no wrap here; the index stays at the count, and the regroup check
                    // below resets it to 0 because a mark was just added.
                    if(m_cardIndex >= m_cards.value.Count)
                    {
                        m_cardSelection = false;
                        // Set control to false
                        m_cardSelectionEnd = true;
                        yield return m_settings.techPhaseController.CompletedPhase("deck-end");
                    }
                    // Card Was Marked
                    yield return m_settings.techPhaseController.CompletedPhase("mark-card");
                }
            }
            
            // For gamepads, marked cards must exist and either a finish was requested or a
            // selection reached the deck end. For pointers, marked cards must exist and either a
            // card was passed without being marked or the deck ended. For example, a mark at 5
            // moves the index to 6 (gap 1, no regroup); one more swipe to 7 gives a gap of 2 and
            // triggers the regroup.
            if(((m_controllerInputDevice && m_chosenCardPositions.Count > 0 && (m_cardSelectionEnd || (m_cardSelection && m_cardIndex >= m_cards.value.Count)))) || ((!m_controllerInputDevice && m_chosenCardPositions.Count > 0 && (m_cardIndex - m_lastChosenCardIndex > 1 || m_cardSelectionEnd))))
            {
                m_cardSelectionEnd = false;
                m_cardSelection = false;
                m_controllerCardSelecting = false;

                // The regroup turns injogged cards into plain Tracked ones, hands the chosen cards
                // to MoveSelectedCardsToBack, clears states past the stack depth, rewinds to 0 and
                // plays the switch animation before freezing the spring animation again.
                m_cardIndex = 0;

                // Clear all m_trackedAndInjog
                for (int i = 0; i < m_cards.value.Count; i++)
                {
                    if (m_cards.value[i, false].cardState == CardState.TrackedAndInjog)
                    {
                        m_cards.value[i, false].SetState(CardState.Tracked);
                    }
                }

                m_cards.value.MoveSelectedCardsToBack(m_chosenCards);
                ClearCardStateBeyondDeal();
                m_cards.value.cardIndex = m_cardIndex;
                m_cards.Raise();

                m_chosenCardPositions.Clear();
                m_chosenCards.Clear();

                // Set before the switch animation so SkinRightUpdate shows the end-selection skin
                // until the spring animation is frozen again.
                m_playingShuffleAnimation = true;
                leftTrack = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftSwitchAnimation, false);
                leftTrack.TimeScale = 1f;
                yield return new WaitForSpineAnimationComplete(leftTrack, false);

                leftTrack = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftSpringAnimation, false);
                leftTrack.TimeScale = 0f;
                m_playingShuffleAnimation = false;
                yield return m_settings.techPhaseController.CompletedPhase("stack-group");
            }

            // While nothing is pressed, the pointer tap interaction is kept armed and the swipe
            // origin is cleared, so the next press measures from its own start.
            if(!m_inputPressed)
            {
                if(!m_cardMarkInteraction.isActive && !m_controllerInputDevice)
                {
                    m_cardMarkInteraction.Activate(InteractionType.None, false, false, false);
                }

                originalTouchPos = Vector2.zero;
                yield return null;
                continue;
            }

            if(m_inputPressed)
            {
                // Vector2.zero marks an unset origin; the first pressed frame stores the pointer
                // position that later displacement is measured from.
                if(originalTouchPos == Vector2.zero && !m_controllerInputDevice)
                {
                    originalTouchPos = m_inputPosition;
                }

                float inputDisplacement = 0f;

                if(m_controllerInputDevice)
                {
                    // The d-pad overrides the stick, with east taking precedence: east gives plus
                    // the speed modifier and west gives minus the modifier. Otherwise the stick's
                    // x value is used.
                    inputDisplacement = m_dpadEastButtonPress ? m_settings.m_dpadSpeedModifier : m_dpadWestButtonPress ? -m_settings.m_dpadSpeedModifier : m_inputPosition.x;
                }
                else if(!m_controllerInputDevice)
                {
                    inputDisplacement = m_inputPosition.x - originalTouchPos.x;
                }


                // Displacement at or above -0.15 on a gamepad or -25 on a pointer, which includes
                // any rightward movement, does not advance. The tap interaction stays active so a
                // mark is still possible.
                if((m_controllerInputDevice && inputDisplacement >= -0.15f) || (!m_controllerInputDevice && inputDisplacement >= -25f))
                {
                    if(!m_cardMarkInteraction.isActive)
                    {
                        m_cardMarkInteraction.Activate(InteractionType.None, false, false, false);
                    }

                    yield return null;
                    continue;
                }
                else
                {
                    if(m_cardMarkInteraction.isActive)
                    {
                        m_cardMarkInteraction.Deactivate();
                    }

                    float waitTime = 0f;
                    if(m_controllerInputDevice)
                    {
                        if(m_inputPosition.x < -0.15f && !m_dpadEastButtonPress && !m_dpadWestButtonPress)
                        {
                            m_cardSelectionEnd = true;
                        }

                        float value = Mathf.Abs(inputDisplacement);

                        // Both curves take the absolute displacement; the selection curve is used
                        // while a gamepad selection is in progress.
                        float curveSpeedControllerValue = Mathf.Abs(inputDisplacement);
                        
                        waitTime = (m_cardSelection) ? m_settings.m_swipeSelectionCurveSpeed.Evaluate(value) : m_settings.m_swipeCurveSpeedController.Evaluate(curveSpeedControllerValue);
                    }
                    else if(!m_controllerInputDevice)
                    {
                        // The swipe is clamped to the range from minus the trigger point to 0,
                        // then normalised. For example, with a trigger point of 200, a
                        // displacement of -50 evaluates the curve at 0.25, and -300 is clamped to
                        // give 1.
                        inputDisplacement = Mathf.Clamp(inputDisplacement, -m_settings.m_inputMaxShuffleTriggerPoint, 0);
                        float value = Mathf.Abs(inputDisplacement) / m_settings.m_inputMaxShuffleTriggerPoint;
                        waitTime = m_settings.m_swipeCurveSpeed.Evaluate(value);
                    }
                    
                    // A swipe whose wait is short enough skips the ace pause. For example, with a
                    // minimum speed of 0.5, a maximum of 0.1 and a threshold of 0.5, ignoreValue
                    // is 0.2, so any wait under 0.3 ignores the rule.
                    float ignoreValue = (m_settings.m_minSwipeSpeed - m_settings.m_maxSwipeSpeed) * ((m_controllerInputDevice) ? m_settings.m_aceStickyControllerIgnoreThreshold : m_settings.m_aceStickyIgnoreThreshold);
                    bool ignoreAceRule = m_settings.m_minSwipeSpeed - ignoreValue > waitTime;
                    
                    // Looks at the next card, falling back to the current one at the last position
                    // so the index stays in range.
                    bool aceInFront = m_cards.value[(m_cardIndex + 1 < m_cards.value.Count) ? m_cardIndex + 1 : m_cardIndex, false].value == CardValue.Ace;
                    bool limboCardInFront = m_cards.value[(m_cardIndex + 1 < m_cards.value.Count) ? m_cardIndex + 1 : m_cardIndex, false] == m_settings.m_limboCard.value;
                    bool showAceCondition = LimboVersion ? limboCardInFront : aceInFront;
                    // If the next card is an ace (or the limbo card in limbo mode), the index is
                    // not at the last card and the swipe is not fast enough to ignore the rule,
                    // the wait is raised to at least the ace show time.
                    if(m_cardIndex < m_cards.value.Count - 1 && showAceCondition && !ignoreAceRule && waitTime < m_settings.m_aceShowTime)
                    {
                        waitTime = m_settings.m_aceShowTime;
                    }

                    // Every gamepad advance requests a finish, so any marked cards are regrouped
                    // on the next pass.
                    if(m_controllerInputDevice)
                    {
                        m_cardSelectionEnd = true;
                    }
                    
                    m_cardIndex++;
                    m_cards.value.cardIndex = m_cardIndex;
                    m_cards.Raise();
                    m_settings.m_objectiveText.value = "";
                    
                    leftTrack.TrackTime = m_cardIndex * step;

                    if(m_cardIndex >= m_cards.value.Count)
                    {
                        m_cardIndex = 0;
                        m_cards.value.cardIndex = m_cardIndex;
                        m_cards.Raise();
                        leftTrack.TrackTime = m_cardIndex * step;

                        yield return new WaitForSeconds(m_settings.m_resetShuffleDelay);
                        yield return m_settings.techPhaseController.CompletedPhase("deck-end");
                    }

                    // The computed wait paces the advance; a stronger swipe gives a shorter wait
                    // if the curve falls with its input.
                    yield return new WaitForSeconds(waitTime);
                    continue;
                }
            }
        }
    }

    /// <summary>
    /// Sets every card from StackDepth to the end of the deck back to None; when StackDepth is at
    /// or past the deck count the loop does nothing.
    /// </summary>
    void ClearCardStateBeyondDeal()
    {
        for(int i = m_stackConstraints.StackDepth; i < m_cards.value.Count; i++)
        {
            m_cards.value[i, true].SetState(CardState.None);
        }
    }

    /// <summary>
    /// Does nothing if the current position is already marked. Otherwise it records whether the
    /// card was Tracked, sets it to TrackedAndInjog and records its position and Card. It builds a
    /// preview deck in which the chosen cards are moved to the end, refreshes the constraint UI
    /// with it, and publishes the card as the context card. The caller advances m_cardIndex itself.
    /// </summary>
    void MarkCard()
    {
        if(!m_chosenCardPositions.Contains(m_cardIndex))
        {
            // A fresh deck is trimmed by taking from the front until it matches a smaller working
            // deck (for example 52 against 40 takes 12), then overwritten in the working order.
            Cards zeroDeck = new Cards();
            zeroDeck.FreshDeck(false);

            if(m_cards.value.Count != zeroDeck.Count)
            {
                if(m_cards.value.Count < zeroDeck.Count)
                {
                    float c = zeroDeck.Count - m_cards.value.Count;

                    for(int i = 0; i < c; i++)
                    {
                        zeroDeck.Take(0);
                    }
                }
            }

            // Tests the Tracked flag bit before the state is overwritten below.
            bool wasTrackedPreviously = (m_cards.value[m_cardIndex, false].cardState & CardState.Tracked) != 0;
            
            m_cards.value[m_cardIndex, false].SetState(CardState.TrackedAndInjog);

            // The deck's index is moved past the marked card here so listeners update before the
            // caller increments m_cardIndex.
            m_cards.value.cardIndex = m_cardIndex + 1;
            m_cards.Raise();
            
            for(int i = 0; i < m_cards.value.Count; i++)
            {
                zeroDeck[i, false] = m_cards.value[i, false];
            }

            m_lastChosenCardIndex = m_cardIndex;

            m_chosenCardPositions.Add(m_cardIndex);
            m_chosenCards.Add(m_cards.value[m_cardIndex, false]);

            // Removing every chosen card and then adding them back puts them at the end in marking
            // order, which the constraint UI then displays.
            for(int i = 0; i < m_chosenCards.Count; i++)
            {
                zeroDeck.Remove(m_chosenCards[i]);
            }

            for(int i = 0; i < m_chosenCards.Count; i++)
            {
                zeroDeck.Add(m_chosenCards[i]);
            }

            // Refreshes the constraints ui to show value has been tracked.
            handStackUI.Refresh(zeroDeck, true);
            
            m_settings.m_contextCard.value = m_cards.value[m_cardIndex, false];
            m_settings.m_contextCardWasPreviouslyTracked.value = wasTrackedPreviously;
        }
    }

    /// <summary>
    /// Exit and reset events are dropped while dialogue is showing; exit ends the interaction and
    /// reset restarts it.
    /// </summary>
    public void OnEventRaised(GameEvent raisedEvent)
    {
        if(m_dialogueShowing.value)
        {
            return;
        }

        if(raisedEvent == m_settings.exitTechnique)
        {
            EndInteraction();
        }
        else if(raisedEvent == m_settings.m_resetTechnique)
        {
            ResetTechnique();
        }
    }

    /// <summary>
    /// Called when the constraints are satisfied or on the exit event. It flags the end so Update
    /// keeps the right button hidden, disarms the tap interaction and runs EndSequence.
    /// </summary>
    public void EndInteraction()
    {
        m_endSequence = true;
        preventRightButtonDisplayVar.value = true;

        m_cardMarkInteraction.Deactivate();

        StartCoroutine(EndSequence());
    }

    /// <summary>
    /// Stops the interaction loop and the suspicion timing, and regroups any pending marks the same
    /// way the loop does. It clears leftover injog states, sets the failure flag if the constraints
    /// are not satisfied, then plays the end-spring and exit animations. Finally it detaches the
    /// skin handlers, waits for the "end" phase and disables the component.
    /// </summary>
    IEnumerator EndSequence()
    {
        if(m_interactionCoroutine != null)
        {
            StopCoroutine(m_interactionCoroutine);
            m_interactionCoroutine = null;
        }

        suspicionSystem.StopTiming();

        TrackEntry currentTrack;

        if(m_chosenCardPositions.Count > 0)
        {
            m_cardSelectionEnd = false;
            m_cardSelection = false;
            m_controllerCardSelecting = false;

            m_cardIndex = 0;

            for(int i = 0; i < m_cards.value.Count; i++)
            {
                if(m_cards.value[i, false].cardState == CardState.TrackedAndInjog)
                {
                    m_cards.value[i, false].SetState(CardState.Tracked);
                }
            }

            m_cards.value.MoveSelectedCardsToBack(m_chosenCards);

            ClearCardStateBeyondDeal();

            m_cards.value.cardIndex = m_cardIndex;
            m_cards.Raise();

            m_chosenCardPositions.Clear();
            m_chosenCards.Clear();

            m_playingShuffleAnimation = true;
            currentTrack = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftSwitchAnimation, false);
            currentTrack.TimeScale = 1f;
            yield return new WaitForSpineAnimationComplete(currentTrack, false);

            currentTrack = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftSpringAnimation, false);
            currentTrack.TimeScale = 0f;
            m_playingShuffleAnimation = false;
        }

        // Cards still injogged at this point, for example because no marks were pending, are set
        // back to None before the constraints are checked.
        for(int i = 0; i < m_cards.value.Count; i++)
        {
            if(m_cards.value[i, false].cardState == CardState.TrackedAndInjog)
            {
                m_cards.value[i, false].SetState(CardState.None);
            }
        }
        // Both values are null-checked, and the failure flag is only ever set to true here, never
        // cleared.
        if(m_stackConstraints != null && !m_stackConstraints.IsSatisfiedBy(m_cards, CardState.None, true))
        {
            if(failedTechniqueVar != null && !failedTechniqueVar.value)
                failedTechniqueVar.value = true;
        }

        m_cardIndex = 0;
        m_cards.value.cardIndex = m_cardIndex;
        m_cards.Raise();

        currentTrack = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftEndSpringAnimation, false);
        currentTrack.TimeScale = 1f;
        yield return new WaitForSpineAnimationComplete(currentTrack, false);

        if(m_chosenCardPositions.Count > 0)
        {
            currentTrack = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftSwitchAnimation, false);
            m_cards.value.MoveSelectedCardsToBack(m_chosenCards);
            yield return new WaitForSpineAnimationComplete(currentTrack, false);
        }

        ClearCardStateBeyondDeal();
        currentTrack = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftExitAnimation, false);
        m_rightHandAnimState.SetAnimation(0, m_settings.m_rightExitAnimation, false);
        yield return new WaitForSpineAnimationComplete(currentTrack, false);

        // Detached so the skins stop rebuilding once the hands have left; Run adds these handlers
        // again.
        m_leftHand.UpdateComplete -= SkinLeftUpdate;
        m_rightHand.UpdateComplete -= SkinRightUpdate;

        yield return m_settings.techPhaseController.CompletedPhase("end");

        // Run sets this back to true when the technique is started again.
        enabled = false;
    }
}
