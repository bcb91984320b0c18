/*
 * Runs a two-stage card signalling minigame on Spine skeletons. Run stores the hand and the target
 * suit and value, resets screens and labels, and starts one coroutine chain chosen by the tutorial
 * and skip flags. In the first stage, pointer scrolling or stick and d-pad input become a suit
 * index; UpdateCardsAndSignal turns that index into a signal skin and card art after every update
 * of the first skeleton. Drop then reads a four-way direction that picks Jack, Queen, King or Ace,
 * ChangeAnimation scrubs the second skeleton and its shadow, and the result is reported through
 * the settings' phase controller. The input handlers only latch device state into fields, and the
 * coroutines poll those fields each frame.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// The stage coroutines share _signalIndex, m_curDir and m_nextDir, and the suit and card values in
/// m_fingersSettings. Because of that, only one chain may run at a time, and Run enforces this with
/// StopAllCoroutines before it starts a new one.
/// </summary>
public class FingersAltAct : Technique
{
    private const int MINIMUM_CARD_NUMBER = 1;
    private const int MAXIMUM_CARD_NUMBER = 7;
    /// <summary>
    /// _signalIndex runs from 0 to SIGNAL_COUNT. Index 0 is neutral, and 1 to 4 are clubs, hearts,
    /// spades and diamonds in both signalling loops. The value is also the upper bound the
    /// controller stepping clamps to.
    /// </summary>
    private const int SIGNAL_COUNT = 4;
    private const int SWIPE_UP = 4;
    /// <summary>
    /// The last card of the hand is drawn through this single slot and attachment pair, apart from
    /// the numbered blank card slots that hold the rest of the hand.
    /// </summary>
    private const string TOP_CARD_SLOT_NAME = "TopCard";
    private const string TOP_CARD_ATTACHMENT_NAME = "TopCard";

    /// <summary>
    /// The inspector button calls DebugRun, which starts a full run on a freshly dealt hand without
    /// any calling code.
    /// </summary>
    [InspectorButton("DebugRun")]
    [SerializeField] private FingersSettings m_fingersSettings;
    /// <summary>
    /// Full-screen fade. Run makes it opaque in most routes, FingertipSignalling and Drop tween it
    /// to transparent, and PlayCard tweens it back to opaque so the screen swap in Drop happens
    /// under cover.
    /// </summary>
    [SerializeField] private SpriteRenderer _fadeSprite;

    [Header("Settings")]
    [SerializeField] private bool _tutorialRun;

    public bool TutorialRun
    {
        get => _tutorialRun;
        set => _tutorialRun = value;
    }

    /// <summary>
    /// When set, Run skips suit signalling and goes straight to Drop, and the hint built in Run
    /// accepts any suit.
    /// </summary>
    [SerializeField] private bool _skipFirstPart;

    public bool SkipFirstPart
    {
        get => _skipFirstPart;
        set => _skipFirstPart = value;
    }

    /// <summary>
    /// Turns on Debug.Log lines naming each suit or card as the polling loops select it.
    /// </summary>
    [SerializeField] private bool _debugText;

    [Header("References")]
    [FormerlySerializedAs("m_reminderUI")]
    [SerializeField] private SimpleCardUI m_hintUI;

    [Header("FIRST SCREEN REFERENCES")]
    [SerializeField] private GameObject _firstScreen;
    [SerializeField] private Interaction _signalInteraction;
    [SerializeField] private SkeletonAnimation _cardsSkeletonAnim;
    /// <summary>
    /// Read through the component on every access rather than stored, so it always refers to the
    /// skeleton's current animation state.
    /// </summary>
    private Spine.AnimationState _cardsAnimState => _cardsSkeletonAnim.AnimationState;

    [Header("Alternative Interaction")]
    [SerializeField] private Image _suitIndicator;
    [SerializeField] private Image _suitBackground;
    [SerializeField] private BoolVar m_preventButtonDisplayVar;

    /// <summary>
    /// This array is parallel to attachmentNames. Entry i of both arrays names the slot and
    /// attachment that receive the art of hand card i in UpdateCardsAndSignal.
    /// </summary>
    private readonly string[] slotNames = new string[]
    {
        "Common/cardblank0",
        "Common/cardblank1",
        "Common/cardblank2",
        "Common/cardblank3",
        "Common/cardblank4",
        "Common/cardblank5",
        "Common/cardblank6",
        "Common/cardblank7"
    };

    private readonly string[] attachmentNames = new string[]
    {
        "Card 0",
        "Card 1",
        "Card 2",
        "Card 3",
        "Card 4",
        "Card 5",
        "Card 6",
        "Card 7"
    };

    [Header("SECOND SCREEN REFERENCES")]
    [SerializeField] private GameObject _secondScreen;

    [SerializeField] private SkeletonAnimation _secondCardsSkeletonAnim;
    [SerializeField] private SkeletonAnimation _secondCardsShadowSkeletonAnim;

    private Spine.AnimationState _secondCardsAnimState => _secondCardsSkeletonAnim.AnimationState;

    private Spine.AnimationState _secondCardsShadowAnimState => _secondCardsShadowSkeletonAnim.AnimationState;

    [SerializeField] private Interaction _secondSignalInteraction;
    [SerializeField] private GameObject _secondStageUI;

    [Header("Feedback Labels")]
    [SerializeField] private GameObject correctSuit;

    [SerializeField] private GameObject wrongSuit;
    [SerializeField] private GameObject correctValue;
    [SerializeField] private GameObject wrongValue;

    public override string TechniqueName => "Fingers";

    /// <summary>
    /// Hand given to Run. Every card but the last fills the numbered slots of the first skeleton;
    /// the last card is the top card in both stages.
    /// </summary>
    private Cards _hand = null;
    /// <summary>
    /// Current suit choice, from 0 (neutral) to SIGNAL_COUNT. The same value picks the signal skin
    /// every frame and the drop skin when Drop starts.
    /// </summary>
    private int _signalIndex = 0;
    /// <summary>
    /// The index from the previous frame, used to switch animations only when the choice changes.
    /// The loops set it to -1 before they start, so their first frame always applies an animation.
    /// </summary>
    private int _lastSignalIndex = 0;

    private FingersCrossUI _uiController;

    private IEnumerator _handSignalRoutine = null;

    /// <summary>
    /// Direction of the second-stage choice. In Drop, Left, Bottom, Right and Top set Jack, Queen,
    /// King and Ace.
    /// </summary>
    private enum SelectionDirection
    {
        None,
        Top,
        Right,
        Bottom,
        Left
    }

    /// <summary>
    /// Direction whose start animation is loaded on the second skeleton. Only ChangeAnimation moves
    /// it to m_nextDir, and only after it has rewound the old track, so confirmation picks the end
    /// animation matching what is on screen.
    /// </summary>
    private SelectionDirection m_curDir = SelectionDirection.None;
    /// <summary>
    /// Direction the input points at in the current frame, written by Drop. When it differs from
    /// m_curDir, ChangeAnimation swaps the loaded start animation.
    /// </summary>
    private SelectionDirection m_nextDir = SelectionDirection.None;

    //inputs

    private GameplayInputActions m_inputActions;

    private bool m_keyboardMapping_01_press = false;
    private bool m_keyboardMapping_02_press = false;
    private bool m_keyboardMapping_03_press = false;
    private bool m_keyboardMapping_04_press = false;

    private bool m_inputPressed;
    /// <summary>
    /// Set when the validate button starts and cleared when it is canceled. The first stage also
    /// clears it when validate is pressed on neutral, so that press cannot confirm a suit chosen
    /// afterwards.
    /// </summary>
    private bool m_validateButtonPressed;
    /// <summary>
    /// True when the gamepad scheme was active at enable time. It selects stick and d-pad handling
    /// instead of pointer scrolling in every stage. It is only written in _OnEnable, so _OnDisable
    /// detaches exactly the handler set that _OnEnable attached.
    /// </summary>
    private bool m_controllerDeviceInput;
    /// <summary>
    /// Last value from the controller pointer action. Stage one reads its y and stage two reads x
    /// and y. Nothing resets it, so it keeps the last value the action reported.
    /// </summary>
    private Vector2 m_inputPosition;

    /// <summary>
    /// Player skins are fetched per skeleton, and each display skin starts from one of them before
    /// the signal or drop skin is layered on top.
    /// </summary>
    private Skin m_playerPartOneSkin;
    private Skin m_playerPartTwoSkin;

    private bool m_dpadNorthButtonPress;
    private bool m_dpadSouthButtonPress;
    private bool m_dpadWestButtonPress;
    private bool m_dpadEastButtonPress;

    /// <summary>
    /// Targets from Run. A choice counts as correct when its enum value shares at least one bit
    /// with the target, using the bitwise tests in the stage coroutines.
    /// </summary>
    private Suit _suitToSignal;
    private CardValue _valueToSignal;

    /// <summary>
    /// Builds a new deck, deals five cards into a new hand and calls Run with it. This exercises
    /// the normal non-tutorial route unless the inspector flags say otherwise.
    /// </summary>
    private void DebugRun()
    {
        var deck = new Cards();
        deck.FreshDeck(true);
        var hand = new Cards();
        deck.DealTo(hand, 5);
        Run(hand, Suit.All, CardValue.Ace);
    }

    /// <summary>
    /// Caches the gameplay action asset once. The action maps are registered and the handlers
    /// attached on each enable instead.
    /// </summary>
    private void Awake()
    {
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    /// <summary>
    /// Each performed and canceled handler pair keeps a bool equal to whether its binding is
    /// currently held. The coroutines poll these fields rather than reacting to the events.
    /// </summary>
    private void OnKeyboardMapping1Performed(InputAction.CallbackContext ctx) => m_keyboardMapping_01_press = true;
    private void OnKeyboardMapping2Performed(InputAction.CallbackContext ctx) => m_keyboardMapping_02_press = true;
    private void OnKeyboardMapping3Performed(InputAction.CallbackContext ctx) => m_keyboardMapping_03_press = true;
    private void OnKeyboardMapping4Performed(InputAction.CallbackContext ctx) => m_keyboardMapping_04_press = true;

    private void OnPointerPressPerformed(InputAction.CallbackContext ctx) => m_inputPressed = true;
    private void OnPointerPressCanceled(InputAction.CallbackContext ctx) => m_inputPressed = false;
    private void OnValidateButtonStarted(InputAction.CallbackContext ctx) => m_validateButtonPressed = true;
    private void OnValidateButtonCanceled(InputAction.CallbackContext ctx) => m_validateButtonPressed = false;

    private void OnKeyboardMapping1Canceled(InputAction.CallbackContext ctx) => m_keyboardMapping_01_press = false;
    private void OnKeyboardMapping2Canceled(InputAction.CallbackContext ctx) => m_keyboardMapping_02_press = false;
    private void OnKeyboardMapping3Canceled(InputAction.CallbackContext ctx) => m_keyboardMapping_03_press = false;
    private void OnKeyboardMapping4Canceled(InputAction.CallbackContext ctx) => m_keyboardMapping_04_press = false;

    /// <summary>
    /// Only the controller pointer action writes this value. Pointer input in both stages is read
    /// through the Interaction components instead.
    /// </summary>
    private void OnPointerInteractionPerformed(InputAction.CallbackContext ctx) => m_inputPosition = ctx.ReadValue<Vector2>();

    /// <summary>
    /// The d-pad flags override the stick. In stage one, north and south force the read value to +1
    /// or -1; in stage two, each flag selects its direction on its own.
    /// </summary>
    private void OnDpadNorthBindingStarted(InputAction.CallbackContext ctx) => m_dpadNorthButtonPress = true;
    private void OnDpadSouthBindingStarted(InputAction.CallbackContext ctx) => m_dpadSouthButtonPress = true;
    private void OnDpadWestBindingStarted(InputAction.CallbackContext ctx) => m_dpadWestButtonPress = true;
    private void OnDpadEastBindingStarted(InputAction.CallbackContext ctx) => m_dpadEastButtonPress = true;

    private void OnDpadNorthBindingCanceled(InputAction.CallbackContext ctx) => m_dpadNorthButtonPress = false;
    private void OnDpadSouthBindingCanceled(InputAction.CallbackContext ctx) => m_dpadSouthButtonPress = false;
    private void OnDpadWestBindingCanceled(InputAction.CallbackContext ctx) => m_dpadWestButtonPress = false;
    private void OnDpadEastBindingCanceled(InputAction.CallbackContext ctx) => m_dpadEastButtonPress = false;

    /// <summary>
    /// Samples the active scheme, registers the three action maps and attaches the handlers. It
    /// then poses the first skeleton with the player skin plus the first signal skin on the looping
    /// neutral animation.
    /// </summary>
    protected override void _OnEnable()
    {
        m_controllerDeviceInput = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
        _firstScreen.SetActive(true);
        _secondScreen.SetActive(false);

        InputManager.Instance.RegisterActionMap(m_inputActions.Fingers.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());

        m_inputActions.Fingers.KeyboardMapping1.performed += OnKeyboardMapping1Performed;
        m_inputActions.Fingers.KeyboardMapping2.performed += OnKeyboardMapping2Performed;
        m_inputActions.Fingers.KeyboardMapping3.performed += OnKeyboardMapping3Performed;
        m_inputActions.Fingers.KeyboardMapping4.performed += OnKeyboardMapping4Performed;

        m_inputActions.Pointer.PointerPress.performed += OnPointerPressPerformed;
        m_inputActions.Pointer.PointerPress.canceled += OnPointerPressCanceled;
        m_inputActions.Fingers.ValidateButton.started += OnValidateButtonStarted;
        m_inputActions.Fingers.ValidateButton.canceled += OnValidateButtonCanceled;

        m_inputActions.Fingers.KeyboardMapping1.canceled += OnKeyboardMapping1Canceled;
        m_inputActions.Fingers.KeyboardMapping2.canceled += OnKeyboardMapping2Canceled;
        m_inputActions.Fingers.KeyboardMapping3.canceled += OnKeyboardMapping3Canceled;
        m_inputActions.Fingers.KeyboardMapping4.canceled += OnKeyboardMapping4Canceled;

        // Stick and d-pad handlers are attached only for the gamepad scheme. In pointer mode,
        // m_inputPosition and the d-pad flags are never written and keep whatever values they last
        // had.
        if (m_controllerDeviceInput)
        {
            m_inputActions.Pointer.PointerInteractionController.performed += OnPointerInteractionPerformed;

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
        m_preventButtonDisplayVar.value = false;

        m_playerPartOneSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", _cardsSkeletonAnim.Skeleton);

        // A new skin is assigned and then filled, so the player and signal attachments combine on
        // one skin and the skins stored in the skeleton data are left unchanged.
        _cardsSkeletonAnim.Skeleton.SetSkin(new Skin("displaySkin"));

        var skeleton = _cardsSkeletonAnim.Skeleton;

        skeleton.Skin.Clear();

        SkinUtilities.AddAttachments(skeleton.Skin, m_playerPartOneSkin);
        SkinUtilities.AddAttachments(skeleton.Skin, _cardsSkeletonAnim.Skeleton.Data.FindSkin(m_fingersSettings._signalSkins[0]));

        // After the attachments change, the slots are returned to setup pose and the cache is
        // rebuilt. The animation is then reapplied so the current pose is drawn with the new
        // attachments.
        skeleton.SetSlotsToSetupPose();
        skeleton.UpdateCache();

        _cardsAnimState.Apply(skeleton);

        _cardsAnimState.SetAnimation(0, m_fingersSettings._neutralAnim, loop: true);
    }

    /// <summary>
    /// Undoes _OnEnable in the same groups. It also removes the UpdateComplete hook that Run adds,
    /// so the per-frame skin rebuild stops while the component is disabled.
    /// </summary>
    protected override void _OnDisable()
    {
        InputManager.Instance.UnregisterActionMap(m_inputActions.Fingers.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());

        m_inputActions.Fingers.KeyboardMapping1.performed -= OnKeyboardMapping1Performed;
        m_inputActions.Fingers.KeyboardMapping2.performed -= OnKeyboardMapping2Performed;
        m_inputActions.Fingers.KeyboardMapping3.performed -= OnKeyboardMapping3Performed;
        m_inputActions.Fingers.KeyboardMapping4.performed -= OnKeyboardMapping4Performed;

        m_inputActions.Pointer.PointerPress.performed -= OnPointerPressPerformed;
        m_inputActions.Pointer.PointerPress.canceled -= OnPointerPressCanceled;
        m_inputActions.Fingers.ValidateButton.started -= OnValidateButtonStarted;
        m_inputActions.Fingers.ValidateButton.canceled -= OnValidateButtonCanceled;

        m_inputActions.Fingers.KeyboardMapping1.canceled -= OnKeyboardMapping1Canceled;
        m_inputActions.Fingers.KeyboardMapping2.canceled -= OnKeyboardMapping2Canceled;
        m_inputActions.Fingers.KeyboardMapping3.canceled -= OnKeyboardMapping3Canceled;
        m_inputActions.Fingers.KeyboardMapping4.canceled -= OnKeyboardMapping4Canceled;

        if (m_controllerDeviceInput)
        {
            m_inputActions.Pointer.PointerInteractionController.performed -= OnPointerInteractionPerformed;

            m_inputActions.DPad.Up.performed -= OnDpadNorthBindingStarted;
            m_inputActions.DPad.Down.performed -= OnDpadSouthBindingStarted;
            m_inputActions.DPad.Left.performed -= OnDpadWestBindingStarted;
            m_inputActions.DPad.Right.performed -= OnDpadEastBindingStarted;

            m_inputActions.DPad.Up.canceled -= OnDpadNorthBindingCanceled;
            m_inputActions.DPad.Down.canceled -= OnDpadSouthBindingCanceled;
            m_inputActions.DPad.Left.canceled -= OnDpadWestBindingCanceled;
            m_inputActions.DPad.Right.canceled -= OnDpadEastBindingCanceled;
        }

        _cardsSkeletonAnim.UpdateComplete -= UpdateCardsAndSignal;
    }

    /// <summary>
    /// Entry point for one attempt. With tutorial and skip both off, the chain is
    /// FingertipSignalling, then PlayCard, then Drop. With tutorial on and skip off, only
    /// TutorialSignalling runs, and it ends by disabling the component. With skip on, Drop runs
    /// directly, whatever the tutorial flag.
    /// </summary>
    public void Run(Cards hand, Suit suitToSignal, CardValue valueToSignal)
    {
        enabled = true;
        // Stops any chain left from an earlier Run, so two loops never write the shared index or
        // the selection values at the same time.
        StopAllCoroutines();

        _signalInteraction.Deactivate();
        // The published suit and card are cleared before any loop writes them. The loops later
        // compare these same fields against the targets to decide whether the answer is correct.
        m_fingersSettings._suit.value = Suit.None;
        m_fingersSettings._card.value = CardValue.None;

        _suitToSignal = suitToSignal;
        _valueToSignal = valueToSignal;

        if (hand.Count >= MINIMUM_CARD_NUMBER)
        {
            _ = hand.Count;
        }

        // Every route except tutorial-without-skip forces the fade sprite fully opaque. The skip
        // routes also show the second screen at once, because Drop is the first coroutine to run.
        if (!_skipFirstPart && _tutorialRun)
        {
            _firstScreen.SetActive(true);
            _secondScreen.SetActive(false);
        }
        else if (_tutorialRun && _skipFirstPart)
        {
            var color = _fadeSprite.color;
            color.a = 1f;
            _fadeSprite.color = color;
            _firstScreen.SetActive(false);
            _secondScreen.SetActive(true);
        }
        else
        {
            var color = _fadeSprite.color;
            color.a = 1f;
            _fadeSprite.color = color;
            _firstScreen.SetActive(true);
            _secondScreen.SetActive(false);
        }

        // Clears the second-stage UI, the feedback labels and both direction fields, so a repeated
        // Run starts from neutral instead of the last attempt's choice.
        preventRightButtonDisplayVar.value = true;
        _secondStageUI.SetActive(false);
        _suitBackground.enabled = false;
        _handSignalRoutine = null;
        m_curDir = SelectionDirection.None;
        m_nextDir = SelectionDirection.None;

        _hand = hand;

        correctSuit.SetActive(false);
        wrongSuit.SetActive(false);
        correctValue.SetActive(false);
        wrongValue.SetActive(false);

        // The first skeleton is re-initialised before the player skins are fetched from both
        // skeletons, so the skins are built against its current state.
        _cardsSkeletonAnim.Initialize(false);
        m_playerPartOneSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", _cardsSkeletonAnim.Skeleton);
        m_playerPartTwoSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", _secondCardsSkeletonAnim.Skeleton);

        // Removed before it is subscribed, so a second Run without a disable in between keeps a
        // single handler.
        _cardsSkeletonAnim.UpdateComplete -= UpdateCardsAndSignal;
        _cardsSkeletonAnim.UpdateComplete += UpdateCardsAndSignal;

        _cardsAnimState.SetAnimation(0, m_fingersSettings._cardCountAnims, loop: true);

        // Outside tutorials, the hint shows the target value together with a single suit taken
        // from suitToSignal. When the first stage is skipped, the hint shows Suit.All instead,
        // because no suit will be signalled.
        if (!TutorialRun)
        {
            Suit newSuitToSignal = Cards.GetSingleSuitFrom(suitToSignal);
            CardConstraint newConstraint = new CardConstraint(valueToSignal, SkipFirstPart ? Suit.All : newSuitToSignal);
            m_hintUI.ShowHint(newConstraint);
        }

        // Starts the chain for the chosen route. Only FingertipSignalling continues into PlayCard
        // and Drop; TutorialSignalling stops after the suit.
        if (!_tutorialRun)
        {
            if (!_skipFirstPart)
            {
                StartCoroutine(FingertipSignalling());
            }
            else
            {
                StartCoroutine(Drop());
            }
        }
        else
        {
            if (!_skipFirstPart)
            {
                StartCoroutine(TutorialSignalling());
            }
            else
            {
                StartCoroutine(Drop());
            }
        }
    }

    /// <summary>
    /// Handler for UpdateComplete on the first skeleton, so it runs after each update once Run has
    /// hooked it. It rebuilds the skin from scratch: player attachments first, then the signal skin
    /// for _signalIndex, then the hand's card art. It then reposes the skeleton and reapplies the
    /// animation so the current frame shows the new attachments.
    /// </summary>
    void UpdateCardsAndSignal(ISkeletonAnimation animated)
    {
        var skeleton = _cardsSkeletonAnim.Skeleton;

        skeleton.Skin.Clear();

        SkinUtilities.AddAttachments(skeleton.Skin, m_playerPartOneSkin);

        // The clamp maps _signalIndex 0 and 1 to signal skin 0, 2 to skin 1 and 4 to skin 3.
        // Because the neutral case would compute -1, the lower bound of 0 keeps that index inside
        // the array.
        SkinUtilities.AddAttachments(skeleton.Skin,
            _cardsSkeletonAnim.Skeleton.Data.FindSkin(m_fingersSettings._signalSkins[Mathf.Clamp(_signalIndex - 1, 0, SIGNAL_COUNT)]));

        // Every card except the last goes into the numbered slots in hand order. For example, with
        // 5 cards, cards 0 to 3 fill cardblank0 to cardblank3, and card 4 is drawn by the top-card
        // line below.
        for (var i = 0; i < _hand.Count - 1; i++)
        {
            skeleton.Skin.GetAttachment(slotNames[i], attachmentNames[i], skeleton).SetRegion(CardAtlasRegions.instance[_hand[i, false]], true);
        }

        skeleton.Skin.GetAttachment(TOP_CARD_SLOT_NAME, TOP_CARD_ATTACHMENT_NAME, skeleton)
            .SetRegion(CardAtlasRegions.instance[_hand[_hand.Count - 1, false]], true);

        skeleton.SetSlotsToSetupPose();
        skeleton.UpdateCache();
        _cardsAnimState.Apply(skeleton);
    }

    /// <summary>
    /// Non-tutorial suit selection. Each frame it reads input into _signalIndex, publishes the
    /// matching suit, and switches between the neutral and select animations. The loop exits only
    /// when a confirmation arrives while a suit (index 1 or more) is chosen. It then shows the
    /// right or wrong suit label, stops timing and continues into PlayCard.
    /// </summary>
    private IEnumerator FingertipSignalling()
    {
        // A tween of 0.01 seconds clears the opaque fade that Run set, almost immediately.
        _fadeSprite.DOFade(0f, 0.01f);
        _suitBackground.enabled = true;
        _suitIndicator.enabled = false;
        _cardsAnimState.SetAnimation(0, m_fingersSettings._neutralAnim, loop: false);

        if (!m_controllerDeviceInput)
        {
            _signalInteraction.ActivateScrolled(0, SIGNAL_COUNT + 1, 0, -(SIGNAL_COUNT + 1), true);
        }

        // Suspicion timing covers the whole choice and is stopped only after confirmation, below
        // the loop.
        suspicionSystem.StartTiming();
        var pressed = false;
        _signalIndex = 0;
        _lastSignalIndex = -1;
        _suitIndicator.sprite = m_fingersSettings._suitsIcons[0];
        m_preventButtonDisplayVar.value = false;

        while (true)
        {
            // Pointer route. Any press arms the loop. Releasing with a suit chosen confirms it,
            // while releasing on neutral restarts the scroll interaction so the player can drag
            // again.
            if (!m_controllerDeviceInput)
            {
                if (_signalInteraction.hasPressed)
                {
                    pressed = true;
                    _suitIndicator.enabled = true;
                }

                if (pressed && _signalInteraction.hasReleasedAfterHavingBeenPressed)
                {
                    if (_signalIndex > 0)
                    {
                        m_preventButtonDisplayVar.value = true;
                        break;
                    }

                    _signalInteraction.Deactivate();
                    _signalInteraction.ActivateScrolled(0, SIGNAL_COUNT + 1, 0, -(SIGNAL_COUNT + 1), true);
                }

                // Scroll position maps to bands. Because the branches are tested in order, 0 to
                // just above -1 is neutral, and both (0, 1] and (-1, -2] give clubs. For example,
                // v = -1.5 gives clubs, v = -3 gives spades, and v = -4 or lower gives diamonds.
                // Above 1, no branch matches and the index stays as it was.
                var v = _signalInteraction.y;
                if (pressed && 0f >= v && v > -1f)
                {
                    _signalIndex = 0;
                    _suitIndicator.enabled = false;
                    if (_debugText)
                        Debug.Log("Chosen: NEUTRAL");
                }
                else if (pressed && 1f >= v && v > -2f)
                {
                    _signalIndex = 1;
                    _suitIndicator.enabled = true;
                    _suitIndicator.sprite = m_fingersSettings._suitsIcons[0];
                    if (_debugText)
                        Debug.Log("Chosen: CLUBS");
                }
                else if (pressed && -2f >= v && v > -3f)
                {
                    _signalIndex = 2;
                    _suitIndicator.enabled = true;
                    _suitIndicator.sprite = m_fingersSettings._suitsIcons[1];
                    if (_debugText)
                        Debug.Log("Chosen: HEARTS");
                }
                else if (pressed && -3f >= v && v > -4f)
                {
                    _signalIndex = 3;
                    _suitIndicator.enabled = true;
                    _suitIndicator.sprite = m_fingersSettings._suitsIcons[2];
                    if (_debugText)
                        Debug.Log("Chosen: SPADES");
                }
                else if (pressed && -4f >= v)
                {
                    _signalIndex = 4;
                    _suitIndicator.enabled = true;
                    _suitIndicator.sprite = m_fingersSettings._suitsIcons[3];
                    if (_debugText)
                        Debug.Log("Chosen: DIAMONDS");
                }
            }
            else if (m_controllerDeviceInput)
            {
                // Controller route. Validate confirms only with a suit chosen; on neutral the
                // press is consumed so it cannot confirm later.
                if (m_validateButtonPressed)
                {
                    if (_signalIndex > 0)
                    {
                        m_preventButtonDisplayVar.value = true;
                        break;
                    }

                    m_validateButtonPressed = false;
                }

                // The d-pad has priority over the stick: north reads as y = 1, south as y = -1,
                // and otherwise the last stick y is used.
                float v = m_dpadNorthButtonPress ? 1f : m_dpadSouthButtonPress ? -1f : m_inputPosition.y;

                // One step per tilt. Pushing down past -0.15 moves toward diamonds and pushing up
                // past 0.15 moves toward neutral, clamped to 0 to SIGNAL_COUNT. Another step needs
                // the stick back inside (-0.15, 0.15), which clears pressed. For example, from
                // index 2, two separate down flicks reach 4, and a third flick stays at 4.
                if (!pressed && v <= -0.15f)
                {
                    pressed = true;
                    _signalIndex++;
                    if (_signalIndex >= SIGNAL_COUNT)
                    {
                        _signalIndex = SIGNAL_COUNT;
                    }
                }
                else if (!pressed && 0.15f <= v)
                {
                    pressed = true;
                    _signalIndex--;
                    if (_signalIndex <= 0)
                    {
                        _signalIndex = 0;
                    }
                }
                else if (pressed && v < 0.15f && v > -0.15f)
                {
                    pressed = false;
                }

                // Refreshes the indicator and the prevent-display flag from the index on every
                // frame, so the UI follows the clamped value.
                if (_signalIndex == 0)
                {
                    preventRightButtonDisplayVar.value = true;
                    _suitIndicator.enabled = false;
                    if (_debugText)
                        Debug.Log("Chosen: NEUTRAL");
                }
                else if (_signalIndex == 1)
                {
                    preventRightButtonDisplayVar.value = false;
                    _suitIndicator.sprite = m_fingersSettings._suitsIcons[0];
                    _suitIndicator.enabled = true;
                    if (_debugText)
                        Debug.Log("Chosen: CLUBS");
                }
                else if (_signalIndex == 2)
                {
                    preventRightButtonDisplayVar.value = false;
                    _suitIndicator.sprite = m_fingersSettings._suitsIcons[1];
                    _suitIndicator.enabled = true;
                    if (_debugText)
                        Debug.Log("Chosen: HEARTS");
                }
                else if (_signalIndex == 3)
                {
                    preventRightButtonDisplayVar.value = false;
                    _suitIndicator.sprite = m_fingersSettings._suitsIcons[2];
                    _suitIndicator.enabled = true;
                    if (_debugText)
                        Debug.Log("Chosen: SPADES");
                }
                else if (_signalIndex == 4)
                {
                    preventRightButtonDisplayVar.value = false;
                    _suitIndicator.sprite = m_fingersSettings._suitsIcons[3];
                    _suitIndicator.enabled = true;
                    if (_debugText)
                        Debug.Log("Chosen: DIAMONDS");
                }
            }

            // Publishes the chosen suit every frame. Neutral publishes Suit.None, and the
            // confirmation branch reads the published value back.
            m_fingersSettings._suit.value = (_signalIndex == 1 ? Suit.Clubs :
                _signalIndex == 2 ? Suit.Hearts :
                _signalIndex == 3 ? Suit.Spades :
                _signalIndex == 4 ? Suit.Diamonds :
                Suit.None);

            // Animations change only when the index changes, so the loop does not restart a track
            // every frame.
            if (_signalIndex != _lastSignalIndex)
            {
                if (_signalIndex >= 1 && _signalIndex <= SIGNAL_COUNT)
                {
                    var track = _cardsAnimState.SetAnimation(0, m_fingersSettings._selectAnims, loop: false);
                    // Setting the track time to AnimationEnd shows the final select pose at once.
                    // The suit itself comes from the signal skin that UpdateCardsAndSignal picks
                    // from _signalIndex, so one animation serves all four suits.
                    track.TrackTime = track.AnimationEnd;
                }
                else if (_signalIndex == 0)
                {
                    _cardsAnimState.SetAnimation(0, m_fingersSettings._neutralAnim, loop: false);
                }
            }

            _lastSignalIndex = _signalIndex;

            yield return null;
        }

        _suitBackground.enabled = false;
        _suitIndicator.enabled = false;
        // The check is correct when the published suit shares a bit with the target. Only suits 1
        // to 4 can be confirmed, because the loop never breaks on neutral.
        if (((int)m_fingersSettings._suit.value & (int)_suitToSignal) > 0)
        {
            correctSuit.SetActive(true);
        }
        else
        {
            wrongSuit.SetActive(true);
        }

        preventRightButtonDisplayVar.value = true;
        _signalInteraction.Deactivate();
        suspicionSystem.StopTiming();
        // The feedback label stays visible for 0.45 seconds before the card play sequence starts.
        yield return new WaitForSeconds(0.45f);

        StartCoroutine(PlayCard());
    }

    /// <summary>
    /// Tutorial version of the suit loop. The input handling and index mapping match
    /// FingertipSignalling, but it does not touch the fade or m_preventButtonDisplayVar. In
    /// controller mode it enables the indicator from the start. After confirmation it clears the
    /// objective text only on a correct suit, and then it disables the component without entering
    /// the second stage.
    /// </summary>
    private IEnumerator TutorialSignalling()
    {
        _suitBackground.enabled = true;
        _suitIndicator.enabled = false;

        if (!m_controllerDeviceInput)
        {
            _signalInteraction.ActivateScrolled(0, SIGNAL_COUNT + 1, 0, -(SIGNAL_COUNT + 1), true);
        }

        suspicionSystem.StartTiming();
        var pressed = false;

        if (m_controllerDeviceInput)
        {
            _suitIndicator.enabled = true;
        }

        _signalIndex = 0;
        _lastSignalIndex = -1;
        _suitIndicator.sprite = m_fingersSettings._suitsIcons[0];
        _cardsAnimState.SetAnimation(0, m_fingersSettings._neutralAnim, loop: false);

        while (true)
        {
            if (!m_controllerDeviceInput)
            {
                if (_signalInteraction.hasPressed)
                {
                    pressed = true;
                    _suitIndicator.enabled = true;
                }

                // Releasing on a chosen suit ends the loop. Releasing on neutral restarts the
                // scroll interaction for another drag.
                if (pressed && _signalInteraction.hasReleasedAfterHavingBeenPressed)
                {
                    if (_signalIndex > 0)
                    {
                        break;
                    }

                    _signalInteraction.Deactivate();
                    _signalInteraction.ActivateScrolled(0, SIGNAL_COUNT + 1, 0, -(SIGNAL_COUNT + 1), true);
                }

                // Uses the same ordered bands as the non-tutorial loop. For example, v = 0.5 gives
                // clubs and v = -4 gives diamonds.
                var v = _signalInteraction.y;
                if (pressed && 0f >= v && v > -1f)
                {
                    _signalIndex = 0;
                    _suitIndicator.enabled = false;
                    if (_debugText)
                        Debug.Log("Chosen: NEUTRAL");
                }
                else if (pressed && 1f >= v && v > -2f)
                {
                    _signalIndex = 1;
                    _suitIndicator.enabled = true;
                    _suitIndicator.sprite = m_fingersSettings._suitsIcons[0];
                    if (_debugText)
                        Debug.Log("Chosen: CLUBS");
                }
                else if (pressed && -2f >= v && v > -3f)
                {
                    _signalIndex = 2;
                    _suitIndicator.enabled = true;
                    _suitIndicator.sprite = m_fingersSettings._suitsIcons[1];
                    if (_debugText)
                        Debug.Log("Chosen: HEARTS");
                }
                else if (pressed && -3f >= v && v > -4f)
                {
                    _signalIndex = 3;
                    _suitIndicator.enabled = true;
                    _suitIndicator.sprite = m_fingersSettings._suitsIcons[2];
                    if (_debugText)
                        Debug.Log("Chosen: SPADES");
                }
                else if (pressed && -4f >= v)
                {
                    _signalIndex = 4;
                    _suitIndicator.enabled = true;
                    _suitIndicator.sprite = m_fingersSettings._suitsIcons[3];
                    if (_debugText)
                        Debug.Log("Chosen: DIAMONDS");
                }
            }
            else if (m_controllerDeviceInput)
            {
                if (m_validateButtonPressed)
                {
                    if (_signalIndex > 0)
                    {
                        break;
                    }

                    m_validateButtonPressed = false;
                }

                // Uses the same priority as stage one: d-pad north or south first, then the stick
                // y. Stepping needs a return to the ±0.15 dead zone between steps.
                float v = m_dpadNorthButtonPress ? 1f : m_dpadSouthButtonPress ? -1f : m_inputPosition.y;

                if (!pressed && v <= -0.15f)
                {
                    pressed = true;
                    _signalIndex++;
                    if (_signalIndex >= SIGNAL_COUNT)
                    {
                        _signalIndex = SIGNAL_COUNT;
                    }
                }
                else if (!pressed && 0.15f <= v)
                {
                    pressed = true;
                    _signalIndex--;
                    if (_signalIndex <= 0)
                    {
                        _signalIndex = 0;
                    }
                }
                else if (pressed && v < 0.15f && v > -0.15f)
                {
                    pressed = false;
                }

                if (_signalIndex == 0)
                {
                    preventRightButtonDisplayVar.value = true;
                    _suitIndicator.enabled = false;
                    if (_debugText)
                        Debug.Log("Chosen: NEUTRAL");
                }
                else if (_signalIndex == 1)
                {
                    preventRightButtonDisplayVar.value = false;
                    _suitIndicator.sprite = m_fingersSettings._suitsIcons[0];
                    _suitIndicator.enabled = true;
                    if (_debugText)
                        Debug.Log("Chosen: CLUBS");
                }
                else if (_signalIndex == 2)
                {
                    preventRightButtonDisplayVar.value = false;
                    _suitIndicator.sprite = m_fingersSettings._suitsIcons[1];
                    _suitIndicator.enabled = true;
                    if (_debugText)
                        Debug.Log("Chosen: HEARTS");
                }
                else if (_signalIndex == 3)
                {
                    preventRightButtonDisplayVar.value = false;
                    _suitIndicator.sprite = m_fingersSettings._suitsIcons[2];
                    _suitIndicator.enabled = true;
                    if (_debugText)
                        Debug.Log("Chosen: SPADES");
                }
                else if (_signalIndex == 4)
                {
                    preventRightButtonDisplayVar.value = false;
                    _suitIndicator.sprite = m_fingersSettings._suitsIcons[3];
                    _suitIndicator.enabled = true;
                    if (_debugText)
                        Debug.Log("Chosen: DIAMONDS");
                }
            }

            m_fingersSettings._suit.value = (_signalIndex == 1 ? Suit.Clubs :
                _signalIndex == 2 ? Suit.Hearts :
                _signalIndex == 3 ? Suit.Spades :
                _signalIndex == 4 ? Suit.Diamonds :
                Suit.None);

            // Jumps to the end pose of the select animation when the index changes to a suit, and
            // restarts neutral when the index returns to 0.
            if (_signalIndex != _lastSignalIndex)
            {
                if (_signalIndex >= 1 && _signalIndex <= SIGNAL_COUNT)
                {
                    var track = _cardsAnimState.SetAnimation(0, m_fingersSettings._selectAnims, loop: false);
                    track.TrackTime = track.AnimationEnd;
                }
                else if (_signalIndex == 0)
                {
                    _cardsAnimState.SetAnimation(0, m_fingersSettings._neutralAnim, loop: false);
                }
            }

            _lastSignalIndex = _signalIndex;

            yield return null;
        }

        preventRightButtonDisplayVar.value = true;
        _signalInteraction.Deactivate();
        suspicionSystem.StopTiming();

        // The suit shows as correct when it shares a bit with the target, and the objective text
        // is cleared only in that case.
        if (((int)m_fingersSettings._suit.value & (int)_suitToSignal) > 0)
        {
            correctSuit.SetActive(true);
            m_fingersSettings._objectiveText.value = "";
        }
        else
        {
            if (!_tutorialRun && failedTechniqueVar != null && !failedTechniqueVar.value)
            {
                failedTechniqueVar.value = true;
            }

            wrongSuit.SetActive(true);
        }

        // The label is shown for 0.45 seconds, then the indicator is hidden and the component
        // disables itself, which ends this route.
        yield return new WaitForSeconds(0.45f);

        _suitIndicator.enabled = false;
        enabled = false;
    }

    /// <summary>
    /// Plays the play animation to completion and fades to opaque over 0.25 seconds. It waits the
    /// same time so the screen is covered, and then Drop swaps the screens underneath the fade.
    /// </summary>
    private IEnumerator PlayCard()
    {
        var track = _cardsAnimState.SetAnimation(0, m_fingersSettings._playAnims, loop: false);
        yield return new WaitForSpineAnimationComplete(track);
        _fadeSprite.DOFade(1f, 0.25f);
        yield return new WaitForSeconds(0.25f);
        StartCoroutine(Drop());
    }

    /// <summary>
    /// Second stage. It poses the second skeleton and its shadow with the player skin, the drop
    /// skin for the signalled suit and the top card. It then polls a four-way direction until a
    /// card is confirmed, plays the matching end animation, and reports correct or incorrect
    /// through the phase controller.
    /// </summary>
    IEnumerator Drop()
    {
        _firstScreen.SetActive(false);
        _secondScreen.SetActive(true);

        // Fades out over 0.25 seconds after the screen swap, revealing the second screen.
        _fadeSprite.DOFade(0f, 0.25f);

        _secondCardsSkeletonAnim.Skeleton.SetSkin(new Skin("displaySkin"));

        SkinUtilities.AddAttachments(_secondCardsSkeletonAnim.Skeleton.Skin, m_playerPartTwoSkin);
        // _signalIndex values 1 to 4 select drop skins 0 to 3, so the dropped card matches the
        // suit signalled in the first stage.
        SkinUtilities.AddAttachments(_secondCardsSkeletonAnim.Skeleton.Skin, _secondCardsSkeletonAnim.Skeleton.Data.FindSkin(m_fingersSettings._signalDropSkins[Mathf.Abs(_signalIndex - 1)]));

        _secondCardsSkeletonAnim.Skeleton.SetSlotsToSetupPose();
        _secondCardsAnimState.Apply(_secondCardsSkeletonAnim.Skeleton);

        // Zero-length updates refresh the skeleton and the shadow state without advancing any time
        // before the start animations are set.
        _secondCardsSkeletonAnim.Update(0f);
        _secondCardsShadowAnimState.Update(0f);

        var track = _secondCardsAnimState.SetAnimation(0, m_fingersSettings._cardStartAnim, loop: false);
        _secondCardsShadowAnimState.SetAnimation(0, m_fingersSettings._cardStartShadowAnim, loop: false);

        var skeleton = _secondCardsSkeletonAnim.Skeleton;

        // The top card art is set on the display skin built just above, so the second skeleton
        // shows the same last hand card as the first.
        skeleton.Skin.GetAttachment("Common/cardblank", "Common/cardblank", skeleton)
            .SetRegion(CardAtlasRegions.instance[_hand[_hand.Count - 1, false]], true);

        yield return new WaitForSpineAnimationComplete(track);

        // Yields whatever the phase controller returns for the start2 phase before direction input
        // opens.
        yield return m_fingersSettings._techPhaseController.CompletedPhase("start2");

        // The slide-forward start is loaded frozen at time 0. This gives ChangeAnimation and the
        // neutral rewind a current track to read, while nothing moves until a direction is chosen.
        track = _secondCardsAnimState.SetAnimation(0, m_fingersSettings._cardSlideForwardStartAnim, false);
        track.TimeScale = 0f;
        _secondCardsShadowAnimState.SetAnimation(0, m_fingersSettings._cardSlideForwardStartShadowAnim, false).TimeScale = 0f;

        _secondSignalInteraction.Deactivate();
        _secondStageUI.SetActive(true);

        if (!m_controllerDeviceInput)
        {
            _secondSignalInteraction.ActivateScrolled(
                7, 
                7, 
                -4, 
                -4, 
                true);
        }

        suspicionSystem.StartTiming();

        _uiController = _secondStageUI.GetComponent<FingersCrossUI>();

        // A choice needs the dominant axis beyond the threshold: 1.5 for pointer scrolling and
        // 0.25 for the stick. For example, a stick value of (0.3, 0.1) passes x > 0.25 and |x| >
        // |y|, so it picks Right and King, while (0.2, 0.1) falls to the neutral branch.
        var joystickSensivity = 1.5f;

        if (m_controllerDeviceInput)
        {
            joystickSensivity = 0.25f;
        }

        float xLeft = -joystickSensivity;
        float xRight = joystickSensivity;
        float yTop = joystickSensivity;
        float yBottom = -joystickSensivity;

        // At most one ChangeAnimation runs at a time. Each new direction stops the previous
        // routine before it starts its own.
        IEnumerator activeRoutine = null;

        m_preventButtonDisplayVar.value = false;

        while (true)
        {
            // Controller route. A held d-pad direction wins regardless of the stick, and the
            // branches are tested in the order left, right, top, bottom.
            if (m_controllerDeviceInput)
            {
                if (m_inputPosition.x < xLeft && Mathf.Abs(m_inputPosition.x) > Mathf.Abs(m_inputPosition.y) || m_dpadWestButtonPress) // left
                {
                    if (m_nextDir != SelectionDirection.Left)
                    {
                        if (_debugText)
                            Debug.Log("Signaling: JACK");

                        preventRightButtonDisplayVar.value = false;

                        m_nextDir = SelectionDirection.Left;
                        m_fingersSettings._card.value = CardValue.Jack;
                        _uiController.SetChoice(m_fingersSettings._card.value);

                        if (activeRoutine != null)
                        {
                            StopCoroutine(activeRoutine);
                        }

                        activeRoutine = ChangeAnimation(m_fingersSettings._cardTossStartAnim, m_fingersSettings._cardTossStartShadowAnim);
                        StartCoroutine(activeRoutine);
                    }
                }
                else if (m_inputPosition.x > xRight && Mathf.Abs(m_inputPosition.x) > Mathf.Abs(m_inputPosition.y) || m_dpadEastButtonPress) // right
                {
                    if (_debugText)
                        Debug.Log("Signaling: KING");

                    if (m_nextDir != SelectionDirection.Right)
                    {
                        preventRightButtonDisplayVar.value = false;

                        m_nextDir = SelectionDirection.Right;
                        m_fingersSettings._card.value = CardValue.King;
                        _uiController.SetChoice(m_fingersSettings._card.value);
                        if (activeRoutine != null)
                        {
                            StopCoroutine(activeRoutine);
                        }

                        activeRoutine = ChangeAnimation(m_fingersSettings._cardSlideForwardStartAnim,
                            m_fingersSettings._cardSlideForwardStartShadowAnim);
                        StartCoroutine(activeRoutine);
                    }
                }
                else if (m_inputPosition.y > yTop && Mathf.Abs(m_inputPosition.x) < Mathf.Abs(m_inputPosition.y) || m_dpadNorthButtonPress) // top
                {
                    if (_debugText)
                        Debug.Log("Signaling: ACE");

                    if (m_nextDir != SelectionDirection.Top)
                    {
                        preventRightButtonDisplayVar.value = false;

                        m_nextDir = SelectionDirection.Top;
                        m_fingersSettings._card.value = CardValue.Ace;
                        _uiController.SetChoice(m_fingersSettings._card.value);
                        if (activeRoutine != null)
                        {
                            StopCoroutine(activeRoutine);
                        }

                        activeRoutine = ChangeAnimation(m_fingersSettings._cardDropStartAnim, m_fingersSettings._cardDropStartShadowAnim);
                        StartCoroutine(activeRoutine);
                    }
                }
                else if (m_inputPosition.y < yBottom && Mathf.Abs(m_inputPosition.x) < Mathf.Abs(m_inputPosition.y) || m_dpadSouthButtonPress) // bottom
                {
                    if (_debugText)
                        Debug.Log("Signaling: QUEEN");

                    if (m_nextDir != SelectionDirection.Bottom)
                    {
                        preventRightButtonDisplayVar.value = false;

                        m_nextDir = SelectionDirection.Bottom;
                        m_fingersSettings._card.value = CardValue.Queen;
                        _uiController.SetChoice(m_fingersSettings._card.value);
                        if (activeRoutine != null)
                        {
                            StopCoroutine(activeRoutine);
                        }

                        activeRoutine = ChangeAnimation(m_fingersSettings._cardPutDownStartAnim, m_fingersSettings._cardPutDownStartShadowAnim);
                        StartCoroutine(activeRoutine);
                    }
                }
                else
                {
                    preventRightButtonDisplayVar.value = true;

                    m_nextDir = SelectionDirection.None;
                    m_fingersSettings._card.value = CardValue.None;
                    _uiController.ResetChoice();
                    if (activeRoutine != null)
                    {
                        StopCoroutine(activeRoutine);
                    }

                    // Rewinds both tracks at real-time speed toward frame 0. The inner loop
                    // yields, so no direction input is read until the card is back at its start.
                    // For example, a track at 0.5 seconds needs about 0.5 seconds of frames.
                    track = _secondCardsAnimState.GetCurrent(0);
                    var trackShadow = _secondCardsShadowAnimState.GetCurrent(0);
                    track.TimeScale = 0f;
                    trackShadow.TimeScale = 0f;

                    if (track.TrackTime > 0f)
                    {
                        while (track.TrackTime > 0f)
                        {
                            track.TrackTime = Mathf.Max(track.TrackTime - Time.deltaTime, 0f);
                            trackShadow.TrackTime = Mathf.Max(trackShadow.TrackTime - Time.deltaTime, 0f);

                            yield return null;
                        }
                    }

                    track = null;
                    trackShadow = null;
                }
            }
            else
            {
                // Pointer route, using the same mapping as the controller: left gives Jack, right
                // King, up Ace and down Queen, each judged on the scroll interaction's x and y
                // against ±1.5.
                if (_secondSignalInteraction.x < xLeft && Mathf.Abs(_secondSignalInteraction.x) > Mathf.Abs(_secondSignalInteraction.y)) // left
                {
                    if (m_nextDir != SelectionDirection.Left)
                    {
                        if (_debugText)
                            Debug.Log("Signaling: JACK");

                        m_nextDir = SelectionDirection.Left;
                        m_fingersSettings._card.value = CardValue.Jack;
                        _uiController.SetChoice(m_fingersSettings._card.value);

                        if (activeRoutine != null)
                        {
                            StopCoroutine(activeRoutine);
                        }

                        activeRoutine = ChangeAnimation(m_fingersSettings._cardTossStartAnim, m_fingersSettings._cardTossStartShadowAnim);
                        StartCoroutine(activeRoutine);
                    }
                }
                else if (_secondSignalInteraction.x > xRight && Mathf.Abs(_secondSignalInteraction.x) > Mathf.Abs(_secondSignalInteraction.y)) // right
                {
                    if (m_nextDir != SelectionDirection.Right)
                    {
                        if (_debugText)
                            Debug.Log("Signaling: KING");

                        m_nextDir = SelectionDirection.Right;
                        m_fingersSettings._card.value = CardValue.King;
                        _uiController.SetChoice(m_fingersSettings._card.value);
                        if (activeRoutine != null)
                        {
                            StopCoroutine(activeRoutine);
                        }

                        activeRoutine = ChangeAnimation(m_fingersSettings._cardSlideForwardStartAnim,
                            m_fingersSettings._cardSlideForwardStartShadowAnim);
                        StartCoroutine(activeRoutine);
                    }
                }
                else if (_secondSignalInteraction.y > yTop && Mathf.Abs(_secondSignalInteraction.x) < Mathf.Abs(_secondSignalInteraction.y)) // top
                {
                    if (m_nextDir != SelectionDirection.Top)
                    {
                        if (_debugText)
                            Debug.Log("Signaling: ACE");

                        m_nextDir = SelectionDirection.Top;
                        m_fingersSettings._card.value = CardValue.Ace;
                        _uiController.SetChoice(m_fingersSettings._card.value);
                        if (activeRoutine != null)
                        {
                            StopCoroutine(activeRoutine);
                        }

                        activeRoutine = ChangeAnimation(m_fingersSettings._cardDropStartAnim, m_fingersSettings._cardDropStartShadowAnim);
                        StartCoroutine(activeRoutine);
                    }
                }
                else if (_secondSignalInteraction.y < yBottom && Mathf.Abs(_secondSignalInteraction.x) < Mathf.Abs(_secondSignalInteraction.y)) // bottom
                {
                    if (m_nextDir != SelectionDirection.Bottom)
                    {
                        if (_debugText)
                            Debug.Log("Signaling: QUEEN");

                        m_nextDir = SelectionDirection.Bottom;
                        m_fingersSettings._card.value = CardValue.Queen;
                        _uiController.SetChoice(m_fingersSettings._card.value);
                        if (activeRoutine != null)
                        {
                            StopCoroutine(activeRoutine);
                        }

                        activeRoutine = ChangeAnimation(m_fingersSettings._cardPutDownStartAnim, m_fingersSettings._cardPutDownStartShadowAnim);
                        StartCoroutine(activeRoutine);
                    }
                }
                else
                {
                    // The same neutral handling as the controller route. It clears the choice,
                    // stops the transition and rewinds both tracks to 0 before input is read
                    // again.
                    m_nextDir = SelectionDirection.None;
                    m_fingersSettings._card.value = CardValue.None;
                    _uiController.ResetChoice();
                    if (activeRoutine != null)
                    {
                        StopCoroutine(activeRoutine);
                    }

                    var newTrack = _secondCardsAnimState.GetCurrent(0);
                    var trackShadow = _secondCardsShadowAnimState.GetCurrent(0);
                    newTrack.TimeScale = 0f;
                    trackShadow.TimeScale = 0f;

                    if (newTrack.TrackTime > 0f)
                    {
                        while (newTrack.TrackTime > 0f)
                        {
                            newTrack.TrackTime = Mathf.Max(newTrack.TrackTime - Time.deltaTime, 0f);
                            trackShadow.TrackTime = Mathf.Max(trackShadow.TrackTime - Time.deltaTime, 0f);

                            yield return null;
                        }
                    }

                    newTrack = null;
                    trackShadow = null;
                }

                // A release with no card chosen restarts the scroll interaction, so a new drag
                // begins. A release with a card chosen is left for the confirmation check below
                // instead.
                if (m_fingersSettings._card.value == CardValue.None && _secondSignalInteraction.hasReleased)
                {
                    _secondSignalInteraction.Deactivate();
                    _secondSignalInteraction.ActivateScrolled(
                        7, 
                        7, 
                        -4, 
                        -4, 
                        true);
                }
            }

            // Yields one frame between reading the direction and checking confirmation. A release
            // in the same frame as the choice is therefore seen on the next frame.
            yield return null;

            // Confirmation needs a chosen card plus the validate button (controller) or a release
            // of the scroll interaction (pointer).
            if (m_fingersSettings._card.value != CardValue.None && (m_controllerDeviceInput && m_validateButtonPressed || !m_controllerDeviceInput && _secondSignalInteraction.hasReleased))
            {
                if (activeRoutine != null)
                {
                    StopCoroutine(activeRoutine);
                }

                preventRightButtonDisplayVar.value = true;
                m_preventButtonDisplayVar.value = true;

                // The value is correct when the chosen card shares a bit with the target value.
                var valueSignaledCorrectly = ((int)m_fingersSettings._card.value & (int)_valueToSignal) > 0;

                if (valueSignaledCorrectly)
                {
                    correctValue.SetActive(true);
                }
                else
                {
                    wrongValue.SetActive(true);
                }

                // Outside tutorials, the objective text is cleared whatever the outcome. In a
                // tutorial, it is cleared only on a correct value.
                if (!_tutorialRun)
                {
                    m_fingersSettings._objectiveText.value = "";
                }
                else
                {
                    if (valueSignaledCorrectly)
                    {
                        m_fingersSettings._objectiveText.value = "";
                    }
                }

                // Both tracks are unfrozen so the end animations set below play at normal speed.
                _secondCardsAnimState.GetCurrent(0).TimeScale = 1f;
                _secondCardsShadowAnimState.GetCurrent(0).TimeScale = 1f;

                var animationName = "";
                var animationNameShadow = "";

                // Picks the end animation for m_curDir, the direction whose start animation
                // ChangeAnimation last loaded, rather than the direction input points at now.
                switch (m_curDir)
                {
                    case SelectionDirection.Top:
                        animationName = m_fingersSettings._cardDropEndAnim;
                        animationNameShadow = m_fingersSettings._cardDropEndShadowAnim;
                        break;
                    case SelectionDirection.Right:
                        animationName = m_fingersSettings._cardSlideForwardEndAnim;
                        animationNameShadow = m_fingersSettings._cardSlideForwardEndShadowAnim;
                        break;
                    case SelectionDirection.Bottom:
                        animationName = m_fingersSettings._cardPutDownEndAnim;
                        animationNameShadow = m_fingersSettings._cardPutDownEndShadowAnim;
                        break;
                    case SelectionDirection.Left:
                        animationName = m_fingersSettings._cardTossEndAnim;
                        animationNameShadow = m_fingersSettings._cardTossEndShadowAnim;
                        break;
                    default:
                        break;
                }

                _secondCardsAnimState.SetAnimation(0, animationName, false);
                _secondCardsAnimState.GetCurrent(0).TimeScale = 1f;
                _secondCardsShadowAnimState.SetAnimation(0, animationNameShadow, false);
                _secondCardsShadowAnimState.GetCurrent(0).TimeScale = 1f;

                // Input, UI and timing are closed before waiting, so nothing else is read while
                // the end animation plays.
                FinishPlayInteraction();

                // Waits for the end animation on the second skeleton to finish, and then leaves
                // the polling loop.
                yield return new WaitForSpineAnimationComplete(_secondCardsAnimState.GetCurrent(0));
                break;
            }

            yield return null;
        }

        // Reports the correct or incorrect phase from the confirmed card. A wrong value in a
        // non-tutorial run also sets failedTechniqueVar once, if it is present and still false.
        if (((int)m_fingersSettings._card.value & (int)_valueToSignal) > 0)
        {
            yield return m_fingersSettings._techPhaseController.CompletedPhase("correct");
        }
        else
        {
            if (!_tutorialRun && failedTechniqueVar != null && !failedTechniqueVar.value)
            {
                failedTechniqueVar.value = true;
            }

            yield return m_fingersSettings._techPhaseController.CompletedPhase("incorrect");
        }

        // Disabling ends the technique, and _OnDisable then releases the input maps and handlers.
        enabled = false;
    }

    /// <summary>
    /// Moves the second skeleton and its shadow toward the start animation for m_nextDir. If that
    /// direction is already loaded, it resumes the track unless the track is at its end. Otherwise
    /// it rewinds the old track to 0, loads the new start animation, plays it once and freezes it
    /// on its last frame. Drop stops this routine whenever the input direction changes, so a
    /// partial rewind or partial play can be cut off midway.
    /// </summary>
    private IEnumerator ChangeAnimation(string startAnim, string shadow)
    {
        var track = _secondCardsAnimState.GetCurrent(0);
        var trackShadow = _secondCardsShadowAnimState.GetCurrent(0);
        track.TimeScale = 0f;
        trackShadow.TimeScale = 0f;

        // Same direction again, for example after passing through neutral, which clears m_nextDir
        // but not m_curDir. The rewound track simply plays forward from where it stands.
        if (m_curDir == m_nextDir)
        {
            if (track.TrackTime < track.AnimationEnd)
            {
                track.TimeScale = 1f;
                trackShadow.TimeScale = 1f;
            }
        }
        else
        {
            track.TimeScale = 0f;
            trackShadow.TimeScale = 0f;

            // The rewind runs at real-time speed, one frame per yield. A track at 0.3 seconds
            // therefore takes about 0.3 seconds to reach 0.
            while (track.TrackTime > 0f)
            {
                track.TrackTime = Mathf.Max(track.TrackTime - Time.deltaTime, 0f);
                trackShadow.TrackTime = Mathf.Max(trackShadow.TrackTime - Time.deltaTime, 0f);

                yield return null;
            }

            track = _secondCardsAnimState.SetAnimation(0, startAnim, loop: false);
            trackShadow = _secondCardsShadowAnimState.SetAnimation(0, shadow, loop: false);
            // m_curDir changes only once the new start animation is actually loaded, which keeps
            // the end-animation choice in Drop matched to the track on screen.
            m_curDir = m_nextDir;
            track.TimeScale = 1f;
            trackShadow.TimeScale = 1f;

            yield return new WaitForSpineAnimationComplete(track);

            // Freezing at the end holds the final pose of the start animation until confirmation
            // plays the end animation, or until a direction change rewinds it.
            track.TimeScale = 0f;
            trackShadow.TimeScale = 0f;
        }
    }

    /// <summary>
    /// Closes the second stage. It deactivates the scroll interaction, hides the second-stage UI
    /// and stops the suspicion timing that Drop started.
    /// </summary>
    private void FinishPlayInteraction()
    {
        _secondSignalInteraction.Deactivate();
        _secondStageUI.SetActive(false);
        suspicionSystem.StopTiming();
    }
}
