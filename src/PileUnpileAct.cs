/*
 * Runs a two-handed card riffle: Run resets all state and starts SetupDeck, which waits on the
 * phase controller, splits the deck into left and right halves, then hands off to RiffleDeck
 * (player-driven) or PreviewRiffleDeck (automatic); both end in FinalizeDeck. Each dropped card
 * goes through AddLeftBucket or AddRightBucket, which record the skin bucket reached, reorder the
 * deck, score side streaks for suspicion and prune card states in CheckDeck. Three UpdateComplete
 * handlers rebuild the Spine skins after every skeleton update from the shared riffle indices,
 * shuffle state, bucket lists and dropping flags. With a gamepad the stick drives the left half
 * while the right drops automatically; with mouse or touch a drag drives the right half while the
 * left drops automatically.
 */
using DG.Tweening;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using System;
using System.Collections;
using System.Collections.Generic;
using Interactions;
using Fentafen.Audio;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Random = System.Random;
using TrackEntry = Spine.TrackEntry;
using Skin = Spine.Skin;
using Skeleton = Spine.Skeleton;
using AnimationState = Spine.AnimationState;

/// <summary>
/// The component is switched on by Run and switches itself off at the end of FinalizeDeck, so its
/// enable/disable hooks bracket exactly one run.
/// </summary>
public class PileUnpileAct : Technique
{
    /// <summary>
    /// The InspectorButton attributes refer to the debug methods by string, so renaming DebugRun or
    /// DebugRunTopStack means updating these strings as well.
    /// </summary>
    [InspectorButton("DebugRun")]
    [InspectorButton("DebugRunTopStack")]
    [SerializeField] private PileUnpileSettings m_settings;
    
    [Header("Skeletons")]
    
    [SerializeField] private SkeletonAnimation m_leftHandSkeleton;
    [SerializeField] private SkeletonAnimation m_rightHandSkeleton;
    /// <summary>
    /// This skeleton draws the interleaved pile only while at least one half still has cards; once
    /// both halves are empty, the right hand skeleton draws the pile instead.
    /// </summary>
    [SerializeField] private SkeletonAnimation m_shuffledDeckSkeleton;
    
    [Header("Interactions")]
    
    [SerializeField] private Interaction m_interaction;
    /// <summary>
    /// Used only by StartInput to wait for the single press that begins the split.
    /// </summary>
    [SerializeField] private InteractionController m_initIniteraction;
    
    [Header("Settings / References")]
    [SerializeField] private PileUnpileDeckDisplay m_deckDisplay;
    /// <summary>
    /// When set, the objective text shows prompts during StartInput and RiffleDeck, and any input
    /// clears them.
    /// </summary>
    [SerializeField] private bool m_practiseMode;
    /// <summary>
    /// Preview mode skips the start press and the deck display, and riffles through
    /// PreviewRiffleDeck with no input.
    /// </summary>
    [SerializeField] private bool m_previewMode;
    [SerializeField] private bool m_limboVersion;
    
    /// <summary>
    /// Overwritten in Run with the time of the last key of the active input's speed curve; it caps
    /// the stick or drag value before curve lookup and sets the scroll range of the drag
    /// interaction.
    /// </summary>
    private int m_moveAmount = 5;

    private CardsVar m_deck;
    /// <summary>
    /// Cards still held in each half. Both count down to zero during the riffle, and together they
    /// mark the boundary of the already-shuffled part of the deck.
    /// </summary>
    private int m_leftRiffleIndex;
    private int m_rightRiffleIndex;
    private int m_cutIndex;
    /// <summary>
    /// Bent-sheet bucket each half held when the deck was split; the Riffle skin branch measures
    /// the remaining sheets against these.
    /// </summary>
    private int m_leftStartingBucketIndex;
    private int m_rightStartingBucketIndex;
    /// <summary>
    /// Cards dropped so far. Both the bucket index math and the ShuffleRiffle call read it after it
    /// has been incremented for the current card.
    /// </summary>
    private int m_shuffledCardCount;
    /// <summary>
    /// Tracked-card count taken in Run; RiffleDeck compares it against the count after the riffle
    /// to pick the success or fail phase.
    /// </summary>
    private int m_deckTrackCount;
    
    /// <summary>
    /// Length of the current run of consecutive drops from one side. It is scored by
    /// SuspicionRaise, either per card or at the end of each clump.
    /// </summary>
    private int m_sameSideStreak;
    private Side m_currentStreakSide;

    public override string TechniqueName => "PileUnpile";
    /// <summary>
    /// Pre lasts until the split drop event, Riffle lasts until the join halves event, and Post
    /// runs from then to the end. The skin handlers switch their drawing on this value.
    /// </summary>
    private enum ShuffleState
    {
        Pre,
        Riffle,
        Post
    }
    private ShuffleState m_shuffleState;

    /// <summary>
    /// Bucket indices that left or right drops have reached. Contains checks keep them free of
    /// duplicates, and the last entry of the right list is treated as the newest right bucket.
    /// </summary>
    private List<int> m_leftShuffledIndex;
    private List<int> m_rightShuffledIndex;
    /// <summary>
    /// Decides which half receives the cut index and how deck positions are computed for each side.
    /// Run sets it true for mouse and touch input and false for gamepad.
    /// </summary>
    private bool m_stackGoRight;
    private bool m_automaticMovementStart;
    /// <summary>
    /// Set for the duration of one card's drop animation step; SkinRightUpdate reads these flags to
    /// overlay a blur sheet.
    /// </summary>
    private bool m_leftDroppingCard;
    private bool m_rightDroppingCard;
    /// <summary>
    /// Set by a right drop and cleared by a left drop on the mouse/touch path. It chooses the sheet
    /// layering in a bucket that both sides have reached.
    /// </summary>
    private bool m_lastDroppedRight;
    /// <summary>
    /// While false, the left hand skin is drawn on the right skeleton; while true (from the split
    /// drop until push together), it is drawn on the left skeleton.
    /// </summary>
    private bool m_showLeftHandSkin;

    #region Controller Input
    
    // Controller postions
    private bool m_controllerInputDevice;
    /// <summary>
    /// Set by the validate press handler and cleared at each Run.
    /// </summary>
    private bool m_controllerValidateButton;
    private GameplayInputActions m_inputActions;
    
    private Vector2 m_leftJoystickPosition;
    /// <summary>
    /// Subscribed only when the gamepad scheme is active; its Y value drives left-half drops in
    /// LeftDeckRiffle.
    /// </summary>
    private void LeftJoystickPosition(InputAction.CallbackContext ctx) => m_leftJoystickPosition = ctx.ReadValue<Vector2>();

    private void JoystickValidatePress(InputAction.CallbackContext ctx) => m_controllerValidateButton = true;
    
    #endregion
    #region Touch Input
    private bool m_touchInput;
    #endregion
    #region Skin Cutouts

    /// <summary>
    /// Each flag stays true between an action's performed and canceled callbacks. A held north
    /// press counts as a full upward stick push in LeftDeckRiffle.
    /// </summary>
    private bool m_dpadNorthButtonPress;
    private bool m_dpadSouthButtonPress;
    private bool m_dpadWestButtonPress;
    private bool m_dpadEastButtonPress;
    private void OnDpadNorthBindingStarted(InputAction.CallbackContext ctx) => m_dpadNorthButtonPress = true;
    private void OnDpadSouthBindingStarted(InputAction.CallbackContext ctx) => m_dpadSouthButtonPress = true;
    private void OnDpadWestBindingStarted(InputAction.CallbackContext ctx) => m_dpadWestButtonPress = true;
    private void OnDpadEastBindingStarted(InputAction.CallbackContext ctx) => m_dpadEastButtonPress = true;
    private void OnDpadNorthBindingCanceled(InputAction.CallbackContext ctx) => m_dpadNorthButtonPress = false;
    private void OnDpadSouthBindingCanceled(InputAction.CallbackContext ctx) => m_dpadSouthButtonPress = false;
    private void OnDpadWestBindingCanceled(InputAction.CallbackContext ctx) => m_dpadWestButtonPress = false;
    private void OnDpadEastBindingCanceled(InputAction.CallbackContext ctx) => m_dpadEastButtonPress = false;
    
    private Skin m_leftSkin;
    private Skin m_rightSkin;
    
    /// <summary>
    /// Reads through to the skeleton on every access, so it always returns the current animation
    /// state.
    /// </summary>
    private AnimationState m_leftAnimState => m_leftHandSkeleton.AnimationState;
    private AnimationState m_rightAnimState => m_rightHandSkeleton.AnimationState;
    #endregion

    /// <summary>
    /// Caches the action wrapper. _OnEnable needs it to register maps, so this must run before the
    /// first enable.
    /// </summary>
    private void Awake() => m_inputActions = InputManager.Instance.GameplayInputActions;

    /// <summary>
    /// The input scheme is captured once here, and every subscription depends on it. Changing
    /// scheme mid-run keeps the old handlers until the next disable/enable cycle.
    /// </summary>
    protected override void _OnEnable()
    {
        base._OnEnable();
        
        m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
        m_touchInput = InputManager.Instance.ActiveScheme == InputManager.Scheme.Mobile;
        InputManager.Instance.RegisterActionMap(m_inputActions.PileUnpile.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());
        if (m_controllerInputDevice)
        {
            m_inputActions.PileUnpile.LeftJoystick.performed += LeftJoystickPosition;
            
            m_inputActions.PileUnpile.ControllerValidate.started += JoystickValidatePress;
            
            m_inputActions.DPad.Up.performed += OnDpadNorthBindingStarted;
            m_inputActions.DPad.Down.performed += OnDpadSouthBindingStarted;
            m_inputActions.DPad.Left.performed += OnDpadWestBindingStarted;
            m_inputActions.DPad.Right.performed += OnDpadEastBindingStarted;
            m_inputActions.DPad.Up.canceled += OnDpadNorthBindingCanceled;
            m_inputActions.DPad.Down.canceled += OnDpadSouthBindingCanceled;
            m_inputActions.DPad.Left.canceled += OnDpadWestBindingCanceled;
            m_inputActions.DPad.Right.canceled += OnDpadEastBindingCanceled;
        }
        
        // Re-initialising and updating by zero poses both hands on the first frame of the start
        // animation immediately, before any frame is rendered.
        m_leftHandSkeleton.Initialize(false);
        m_leftAnimState.SetAnimation(0, m_settings.m_startAnim, false);
        m_leftHandSkeleton.Update(0f);
        m_rightHandSkeleton.Initialize(false);
        m_rightAnimState.SetAnimation(0, m_settings.m_startAnim, false);
        m_rightHandSkeleton.Update(0f);
    }
    
    /// <summary>
    /// Unsubscribes under the same captured scheme flag that controlled subscription, so the
    /// removed handlers match the added ones.
    /// </summary>
    protected override void _OnDisable()
    {
        base._OnDisable();
        
        InputManager.Instance.UnregisterActionMap(m_inputActions.PileUnpile.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());
        if (m_controllerInputDevice)
        {
            m_inputActions.PileUnpile.LeftJoystick.performed -= LeftJoystickPosition;
            
            m_inputActions.PileUnpile.ControllerValidate.started -= JoystickValidatePress;
            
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
    /// Both debug entry points rebuild the test deck and mark four cards Tracked before running.
    /// They differ only in the second indexer argument.
    /// </summary>
    public void DebugRun()
    {
        m_settings.m_testDeck.value.FreshDeck(true);
        for (int i = 0; i < 4; i++)
        {
            m_settings.m_testDeck.value[i, false].SetState(CardState.Tracked);
        }
        Run(m_settings.m_testDeck);
    }
    
    public void DebugRunTopStack()
    {
        m_settings.m_testDeck.value.FreshDeck(true);
        for (int i = 0; i < 4; i++)
        {
            m_settings.m_testDeck.value[i, true].SetState(CardState.Tracked);
        }
        Run(m_settings.m_testDeck);
    }

    public bool Practise
    {
        set => m_practiseMode = value;
    }

    public bool PreviewMode
    {
        get => m_previewMode;
        set => m_previewMode = value;
    }

    public bool LimboVersion
    {
        get => m_limboVersion;
        set => m_limboVersion = value;
    }

    /// <summary>
    /// Entry point for a run. It stops any earlier coroutines so a second call restarts cleanly
    /// rather than running two riffles at once, then resets every piece of shared state before
    /// starting SetupDeck.
    /// </summary>
    public void Run(CardsVar cards)
    {
        enabled = true;
        
        StopAllCoroutines();
        m_deckDisplay.ClearDisplay();
        m_interaction.Deactivate();
        
        m_initIniteraction.FlushState();
        m_initIniteraction.Deactivate();
        
        m_controllerValidateButton = false;
        m_showLeftHandSkin = false;

        m_sameSideStreak = 0;
        m_currentStreakSide = Side.Neither;
        // The riffle range equals the last key time of the active curve, truncated to an int; for
        // example, a last key at 4.8 gives 4.
        m_moveAmount = m_controllerInputDevice 
            ? (int)m_settings.m_controllerShuffleSpeedCurve.keys[m_settings.m_controllerShuffleSpeedCurve.keys.Length - 1].time 
            : m_touchInput 
                ? (int)m_settings.m_touchShuffleSpeedCurve.keys[m_settings.m_touchShuffleSpeedCurve.keys.Length - 1].time 
                : (int)m_settings.m_mouseShuffleSpeedCurve.keys[m_settings.m_mouseShuffleSpeedCurve.keys.Length - 1].time;
        m_deck = cards;
        
        m_deckTrackCount = m_deck.value.TrackedCount(m_deck);
        
        m_leftRiffleIndex = 0;
        // Before the split, the right index holds the whole deck, so the Pre skin branch gets
        // InverseLerp 1 and draws every right bent sheet as a single stack.
        m_rightRiffleIndex = m_deck.value.Count;
        m_shuffledCardCount = 0;
        m_leftShuffledIndex = new List<int>();
        m_rightShuffledIndex = new List<int>();
        // Evaluates to true for mouse and touch input and false for gamepad.
        m_stackGoRight = !m_controllerInputDevice || (!m_controllerInputDevice && m_deck.value[0, false].cardState != CardState.Tracked);
        
        m_shuffleState = ShuffleState.Pre;
        m_automaticMovementStart = false;
        m_lastDroppedRight = false;
        m_rightDroppingCard = false;
        m_leftDroppingCard = false;

        m_leftSkin = SpineSkinSelector.Instance.GetCharacterSkinPileUnpile("Player", m_leftHandSkeleton.Skeleton, true);
        m_rightSkin = SpineSkinSelector.Instance.GetCharacterSkinPileUnpile("Player", m_rightHandSkeleton.Skeleton, false);
        // Removing the handlers before adding them stops repeated Run calls from stacking
        // duplicate UpdateComplete handlers.
        m_leftHandSkeleton.UpdateComplete -= SkinLeftUpdate;
        m_rightHandSkeleton.UpdateComplete -= SkinRightUpdate;
        m_shuffledDeckSkeleton.UpdateComplete -= ShuffledDeckSkinUpdate;
        // Each skeleton gets its own fresh empty skin, which the handlers clear and refill on
        // every update without touching the skins in the skeleton data.
        m_leftHandSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
        m_leftHandSkeleton.UpdateComplete += SkinLeftUpdate;
        m_rightHandSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
        m_rightHandSkeleton.UpdateComplete += SkinRightUpdate;
        m_shuffledDeckSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
        m_shuffledDeckSkeleton.UpdateComplete += ShuffledDeckSkinUpdate;
        // The deck skeleton's riffle animation is set with TimeScale 0, so it holds a frozen pose
        // and does not play on its own.
        m_shuffledDeckSkeleton.AnimationState.SetAnimation(0, m_settings.m_riffleAnim, false);
        m_shuffledDeckSkeleton.AnimationState.TimeScale = 0f;
        
        m_dpadNorthButtonPress = false;
        m_dpadSouthButtonPress = false;
        m_dpadWestButtonPress = false;
        m_dpadEastButtonPress = false;
        
        StartCoroutine(SetupDeck());
    }

    /// <summary>
    /// Runs after every left skeleton update and rebuilds the skin from scratch. Resetting slots to
    /// the setup pose and then re-applying the animation state makes the newly added attachments
    /// show on this same frame.
    /// </summary>
    private void SkinLeftUpdate(ISkeletonAnimation animated) 
    {
        SkeletonRenderer skeletonRenderer = m_leftHandSkeleton;
        Skeleton skeleton = skeletonRenderer.Skeleton;
        skeleton.Skin.Clear();
        skeleton.Skin.AddAttachments(m_leftSkin);
        if (m_showLeftHandSkin)
        {
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_leftHandSkin));
        }
        skeleton.SetSlotsToSetupPose();
        skeleton.UpdateCache();
        m_leftAnimState.Apply(skeleton);
    }
    
    /// <summary>
    /// Rebuilds the right skeleton's skin after every update. It starts from the character and
    /// right hand skins, then adds card sheets based on the shuffle state and the remaining cards
    /// in each half.
    /// </summary>
    private void SkinRightUpdate(ISkeletonAnimation animated) 
    {
        SkeletonRenderer skeletonRenderer = m_rightHandSkeleton;
        Skeleton skeleton = skeletonRenderer.Skeleton;
        skeleton.Skin.Clear();
        skeleton.Skin.AddAttachments(m_rightSkin);
        skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightHandSkin));
        
        if (!m_showLeftHandSkin)
        {
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_leftHandSkin));
        }

        int rightBentCardCount = m_settings.m_rightBentCards.Length;
        // Maps the remaining cards to a count of sheets and rounds up. For example, with 10 sheets
        // and 52 cards, 26 remaining gives 5 and 1 remaining gives 1, so a sheet stays visible
        // until the half is empty.
        int rightBentStackIndex = Mathf.CeilToInt((rightBentCardCount) * Mathf.InverseLerp(0f, m_deck.value.Count, m_rightRiffleIndex));
        rightBentStackIndex = Mathf.Clamp(rightBentStackIndex, 0, rightBentCardCount);

        int leftBentCardCount = m_settings.m_leftBentCards.Length;
        int leftBentStackIndex = Mathf.CeilToInt((leftBentCardCount) * Mathf.InverseLerp(0f, m_deck.value.Count, m_leftRiffleIndex));
        leftBentStackIndex = Mathf.Clamp(leftBentStackIndex, 0, leftBentCardCount);
        
        int leftBlurCardCount = m_settings.m_leftBlurCardsSkin.Length;
        // Uses cards already dropped rather than cards remaining, so the blur sheet moves through
        // its array as the pile grows.
        int leftBlurStackIndex = Mathf.CeilToInt((leftBlurCardCount) * Mathf.InverseLerp(0f, m_deck.value.Count, m_shuffledCardCount));
        leftBlurStackIndex = Mathf.Clamp(leftBlurStackIndex, 0, leftBlurCardCount);

        switch (m_shuffleState)
        {
            case ShuffleState.Pre:
            {
                // Before the split, the direction decides which array is walked forward and which
                // is walked from its end. Left sheets appear only once the left index is non-zero.
                if (m_stackGoRight)
                {
                    for (int i = 0; i < rightBentStackIndex; ++i)
                    {
                        skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightBentCards[i]));
                    }
                    if (m_leftRiffleIndex != 0)
                    {
                        for (int i = 0; i < leftBentStackIndex; ++i)
                        {
                            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_leftBentCards[(m_settings.m_leftBentCards.Length - 1) - i]));
                        }
                    }
                }
                else
                {
                    if (m_leftRiffleIndex != 0)
                    {
                        for (int i = 0; i < leftBentStackIndex; ++i)
                        {
                            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_leftBentCards[i]));
                        }
                    }
                    for (int i = 0; i < rightBentStackIndex; ++i)
                    {
                        skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightBentCards[(m_settings.m_rightBentCards.Length - 1) - i]));
                    }
                }
                break;
            }
            case ShuffleState.Riffle:
            {
                // Draws the sheets for i from the starting bucket minus the current bucket up to
                // the starting bucket, indexed from the end of the array. For example, with 10
                // sheets, a start of 5 and a current value of 3, this draws i 2 to 5, which are
                // array entries 7 down to 4. An empty half draws none.
                int rightRiffleIndex = m_rightStartingBucketIndex - rightBentStackIndex;
                int leftRiffleIndex = m_leftStartingBucketIndex - leftBentStackIndex;
                
                for (int i = 0; i <= m_rightStartingBucketIndex; ++i)
                {
                    if (i == rightRiffleIndex)
                    {
                        if (m_rightRiffleIndex != 0)
                        {
                            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightBentCards[(m_settings.m_rightBentCards.Length - 1) - i]));
                        }
                    }
                    else if (i > rightRiffleIndex)
                    {
                        if (m_rightRiffleIndex != 0)
                        {
                            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightBentCards[(m_settings.m_rightBentCards.Length - 1) - i]));
                        }
                    }
                }

                for (int i = 0; i <= m_leftStartingBucketIndex; ++i)
                {
                    if (i == leftRiffleIndex)
                    {
                        if (m_leftRiffleIndex != 0)
                        {
                            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_leftBentCards[(m_settings.m_leftBentCards.Length - 1) - i]));
                        }
                    }
                    else if (i > leftRiffleIndex)
                    {
                        if (m_leftRiffleIndex != 0)
                        {
                            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_leftBentCards[(m_settings.m_leftBentCards.Length - 1) - i]));
                        }
                    }
                }

                // While a card is in flight, a blur sheet is chosen mirrored from the end of the
                // array by the dropped-card bucket. Both sides use the same bucket value.
                if (m_rightDroppingCard)
                {
                    int rightSheetIndex = Mathf.Clamp(m_settings.m_rightBlurCardsSkin.Length - 1 - leftBlurStackIndex, 0, m_settings.m_rightBlurCardsSkin.Length);
                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightBlurCardsSkin[rightSheetIndex]));
                }
                if (m_leftDroppingCard)
                {
                    int leftSheetIndex = Mathf.Clamp(m_settings.m_leftBlurCardsSkin.Length - 1 - leftBlurStackIndex, 0, m_settings.m_leftBlurCardsSkin.Length);
                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_leftBlurCardsSkin[leftSheetIndex]));
                }
                
                // The right skeleton draws the interleaved pile only once both halves are empty,
                // which is exactly when ShuffledDeckSkinUpdate stops drawing it.
                if (m_rightRiffleIndex == 0 && m_leftRiffleIndex == 0)
                {
                    for (int i = 0; i < m_settings.m_rightCardsSkin.Length; ++i)
                    {
                        bool leftPassed = m_leftShuffledIndex.Contains(i);
                        bool rightPassed = m_rightShuffledIndex.Contains(i);
                        if (leftPassed || rightPassed)
                        {
                            if (leftPassed && rightPassed)
                            {
                                // In a bucket both sides reached, the left top sheet is used only
                                // for the newest right bucket when the last drop came from the
                                // left. Every other shared bucket gets the right sheet plus the
                                // left bottom sheet.
                                if (m_lastDroppedRight && i == m_rightShuffledIndex[m_rightShuffledIndex.Count - 1])
                                {
                                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightCardsSkin[m_settings.m_rightCardsSkin.Length - 1 - i]));
                                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_leftCardsBottomSkin[m_settings.m_leftCardsBottomSkin.Length - 1 - i]));
                                }
                                else if (i == m_rightShuffledIndex[m_rightShuffledIndex.Count - 1])
                                {
                                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_leftCardsTopSkin[m_settings.m_leftCardsTopSkin.Length - 1 - i]));
                                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightCardsSkin[m_settings.m_rightCardsSkin.Length - 1 - i]));
                                }
                                else
                                {
                                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightCardsSkin[m_settings.m_rightCardsSkin.Length - 1 - i]));
                                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_leftCardsBottomSkin[m_settings.m_leftCardsBottomSkin.Length - 1 - i]));
                                }
                            }
                            else if (leftPassed)
                            {
                                skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_leftCardsBottomSkin[m_settings.m_leftCardsBottomSkin.Length - 1 - i]));
                            }
                            else if (rightPassed)
                            {
                                skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightCardsSkin[m_settings.m_rightCardsSkin.Length - 1 - i]));
                            }
                        }
                    }
                }
                break;
            }
            // FinalizeDeck resets the right index to the full deck before entering Post, so this
            // draws the full count of sheets as one joined stack.
            case ShuffleState.Post:
            {
                for (int i = 0; i < rightBentStackIndex; ++i)
                {
                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightCardsSkin[i]));
                }
                break;
            }
        }

        skeleton.SetSlotsToSetupPose();
        skeleton.UpdateCache();
        m_rightAnimState.Apply(skeleton);
    }
    
    /// <summary>
    /// Rebuilds the deck skeleton's skin after every update. It draws the interleaved pile from the
    /// two bucket lists, using the same layering rules as the right skeleton, but only during
    /// Riffle while either half still has cards.
    /// </summary>
    private void ShuffledDeckSkinUpdate(ISkeletonAnimation animated) 
    {
        SkeletonRenderer skeletonRenderer = m_shuffledDeckSkeleton;
        Skeleton skeleton = skeletonRenderer.Skeleton;
        skeleton.Skin.Clear();
        if (m_shuffleState == ShuffleState.Riffle)
        {
            if(m_rightRiffleIndex > 0 || m_leftRiffleIndex > 0)
            {
                for (int i = 0; i < m_settings.m_rightCardsSkin.Length; ++i)
                {
                    bool leftPassed = m_leftShuffledIndex.Contains(i);
                    bool rightPassed = m_rightShuffledIndex.Contains(i);
                    if (leftPassed || rightPassed)
                    {
                        if (leftPassed && rightPassed)
                        {
                            if (m_lastDroppedRight && i == m_rightShuffledIndex[m_rightShuffledIndex.Count - 1])
                            {
                                skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightCardsSkin[m_settings.m_rightCardsSkin.Length - 1 - i]));
                                skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_leftCardsBottomSkin[m_settings.m_leftCardsBottomSkin.Length - 1 - i]));
                            }
                            else if (i == m_rightShuffledIndex[m_rightShuffledIndex.Count - 1])
                            {
                                skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_leftCardsTopSkin[m_settings.m_leftCardsTopSkin.Length - 1 - i]));
                                skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightCardsSkin[m_settings.m_rightCardsSkin.Length - 1 - i]));
                            }
                            else
                            {
                                skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightCardsSkin[m_settings.m_rightCardsSkin.Length - 1 - i]));
                                skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_leftCardsBottomSkin[m_settings.m_leftCardsBottomSkin.Length - 1 - i]));
                            }
                        }
                        else if (leftPassed)
                        {
                            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_leftCardsBottomSkin[m_settings.m_leftCardsBottomSkin.Length - 1 - i]));
                        }
                        else if (rightPassed)
                        {
                            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightCardsSkin[m_settings.m_rightCardsSkin.Length - 1 - i]));
                        }
                    }
                }
            }
        }
        skeleton.SetSlotsToSetupPose();
        skeleton.UpdateCache();
        m_shuffledDeckSkeleton.AnimationState.Apply(skeleton);
    }

    /// <summary>
    /// Sequences the split: it waits for phases, the start animation and the player press, then
    /// computes the cut and halves, records the starting buckets and plays the split and bent
    /// animations before choosing the riffle coroutine.
    /// </summary>
    private IEnumerator SetupDeck()
    {
        // Deck Prepare
        yield return m_settings.techPhaseController.CompletedPhase("run");

        // Split Deck
        m_leftAnimState.SetAnimation(0, m_settings.m_startAnim, false);
        TrackEntry rightEntry = m_rightAnimState.SetAnimation(0, m_settings.m_startAnim, false);
        yield return new WaitForSpineAnimationComplete(rightEntry);
        yield return m_settings.techPhaseController.CompletedPhase("run");
        yield return null; // prevent possibility of input going straight through phase
        if(!PreviewMode)
            yield return StartInput();
        
        m_leftAnimState.SetAnimation(0, m_settings.m_splitAnim, false);
        rightEntry = m_rightAnimState.SetAnimation(0, m_settings.m_splitAnim, false);
        // Mouse input cuts below the middle by the configured offset; gamepad and touch cut at the
        // exact middle. For example, 52 cards with an offset of 2 gives 24 for mouse and 26
        // otherwise.
        m_cutIndex = !m_controllerInputDevice && !m_touchInput ? (m_deck.value.Count / 2) - m_settings.m_cutOffset : m_deck.value.Count / 2;
        
        // With the stack going right, the right half holds the cut count and the left half holds
        // the rest. For example, 52 cards cut at 24 gives right 24 and left 28.
        m_leftRiffleIndex = m_stackGoRight ? m_deck.value.Count - m_cutIndex : m_cutIndex;
        m_rightRiffleIndex = m_stackGoRight ? m_cutIndex : m_deck.value.Count - m_cutIndex;

        m_deckDisplay.ClearDisplay();
        if (!m_previewMode)
        {
            m_deckDisplay.SetupDisplay(m_deck, m_stackGoRight, m_cutIndex, LimboVersion);
        }
        
        // Computed once at the split so the Riffle skin branch can measure how many bent sheets
        // each half has lost since then.
        int leftFirstBucketIndex = Mathf.CeilToInt((m_settings.m_leftBentCards.Length) * Mathf.InverseLerp(0f, m_deck.value.Count, m_leftRiffleIndex));
        m_leftStartingBucketIndex = leftFirstBucketIndex;
        int rightFirstBucketIndex = Mathf.CeilToInt((m_settings.m_rightBentCards.Length) * Mathf.InverseLerp(0f, m_deck.value.Count, m_rightRiffleIndex));
        m_rightStartingBucketIndex = rightFirstBucketIndex;
        
        // The skin handlers switch to the Riffle branch and move the left hand skin to its own
        // skeleton at the split drop event, mid-animation, rather than at the end of the
        // animation.
        yield return new WaitForSpineEvent(m_rightAnimState, m_settings.m_splitDropEvent, true);

        m_shuffleState = ShuffleState.Riffle;
        m_showLeftHandSkin = true;

        yield return new WaitForSpineAnimationComplete(rightEntry);
        
        // Split deck to bend
        m_leftAnimState.SetAnimation(0, m_settings.m_bentAnim, false);
        rightEntry = m_rightAnimState.SetAnimation(0, m_settings.m_bentAnim, false);
        yield return new WaitForSpineAnimationComplete(rightEntry);
        
        yield return m_settings.techPhaseController.CompletedPhase("split-deck");

        if (PreviewMode)
        {
            StartCoroutine(PreviewRiffleDeck());
        }
        else
        {
            StartCoroutine(RiffleDeck());
        }
    }

    /// <summary>
    /// Plays the riffle without input by alternating one left and one right drop every 0.03
    /// seconds. Each drop moves its frozen riffle animation forward by one fifty-second of its
    /// length, and once one half is empty the other continues alone.
    /// </summary>
    private IEnumerator PreviewRiffleDeck()
    {
        TrackEntry leftEntry = m_leftAnimState.SetAnimation(0, m_settings.m_riffleAnim, false);
        TrackEntry rightEntry = m_rightAnimState.SetAnimation(0, m_settings.m_riffleAnim, false);
        leftEntry.TimeScale = 0f;
        rightEntry.TimeScale = 0f;

        yield return m_settings.techPhaseController.CompletedPhase("start");
        
        float leftTimeStep = leftEntry.AnimationEnd/52f;
        float rightTimeStep = rightEntry.AnimationEnd/52f;
        int leftShuffledCounter = 0;
        int rightShuffledCounter = 0;
        leftEntry.TrackTime = leftTimeStep * leftShuffledCounter;
        rightEntry.TrackTime = rightTimeStep * rightShuffledCounter;
        // A single WaitForSeconds is reused for every drop instead of allocating a new one per
        // card.
        WaitForSeconds delay = new WaitForSeconds(0.03f);
        while (m_leftRiffleIndex > 0 || m_rightRiffleIndex > 0)
        {
            if (m_leftRiffleIndex > 0)
            {
                m_leftRiffleIndex--;
                leftEntry.TrackTime = leftTimeStep * ++leftShuffledCounter;
                
                m_shuffledCardCount++;
                AddLeftBucket();
                yield return delay;
            }
            if (m_rightRiffleIndex > 0)
            {
                m_rightRiffleIndex--;
                rightEntry.TrackTime = rightTimeStep * ++rightShuffledCounter;
                
                m_shuffledCardCount++;
                AddRightBucket();
                yield return delay;
            }
        }

        StartCoroutine(FinalizeDeck());
    }

    /// <summary>
    /// Waits each frame until the press interaction reports a press, then flushes and deactivates
    /// it. The objective text is cleared on exit even outside practise mode.
    /// </summary>
    private IEnumerator StartInput()
    {
        if(m_practiseMode) 
            m_settings._objectiveText.value = "press";
        
        m_initIniteraction.Activate(InteractionFlags.Pressed);
        while (true)
        {
            if (m_initIniteraction.HasPressed)
            {
                m_initIniteraction.FlushState();
                m_initIniteraction.Deactivate();
                break;
            }
            yield return null;
        }
        m_settings._objectiveText.value = "";
    }
    
    /// <summary>
    /// Starts both half coroutines concurrently and polls each frame until both indices reach zero.
    /// Then it compares the tracked count with the baseline from Run; a mismatch marks the
    /// technique failed, setting the flag only from false to true, and plays the fail phase.
    /// </summary>
    private IEnumerator RiffleDeck()
    {
        yield return null; // prevent possibility of input going straight through phase
        
        if (m_settings.m_passiveSuspicion) suspicionSystem.StartTiming();
        if(m_practiseMode) 
            m_settings._objectiveText.value = "swipe";
        m_automaticMovementStart = true;
        
        // start
        StartCoroutine(LeftDeckRiffle());
        StartCoroutine(RightDeckRiffle());
        while (m_leftRiffleIndex > 0 || m_rightRiffleIndex > 0)
        {
            yield return null;
        }

        if (m_settings.m_passiveSuspicion) suspicionSystem.StopTiming();
        if (m_deck.value.TrackedCount(m_deck) == m_deckTrackCount)
        {
            yield return m_settings.techPhaseController.CompletedPhase("shuffle-success");
        }
        else
        {
            if (failedTechniqueVar != null && failedTechniqueVar.value == false)
            {
                failedTechniqueVar.value = true;
            }
            yield return m_settings.techPhaseController.CompletedPhase("shuffle-fail");
        }
        
        StartCoroutine(FinalizeDeck());
    }

    /// <summary>
    /// On gamepad, each upward stick push past 0.15, or a held north press, drops one left card and
    /// then waits for an interval read from the controller curve. On mouse and touch, the left half
    /// drops on its own at the configured automatic speed.
    /// </summary>
    private IEnumerator LeftDeckRiffle()
    {
        TrackEntry entry = m_leftAnimState.SetAnimation(0, m_settings.m_riffleAnim, false);
        entry.TimeScale = 0f;
        // The riffle animation is frozen and moved forward by one fifty-second of its length per
        // dropped card.
        float timeStep = entry.AnimationEnd/52f;
        int shuffledCounter = 0;
        entry.TrackTime = timeStep * shuffledCounter;

        float automaticShuffleSpeed = m_controllerInputDevice ? 0f : m_settings.m_automaticRiffleSpeed;

        m_leftJoystickPosition = Vector2.zero;
        if (m_controllerInputDevice)
        {
            while (true)
            {
                if (Mathf.Abs(m_leftJoystickPosition.y) > 0.15f || m_dpadNorthButtonPress)
                {
                    if (!m_automaticMovementStart)
                    {
                        m_automaticMovementStart = true;
                        if (m_practiseMode)
                        {
                            m_settings._objectiveText.value = "";
                        }
                    }
                }
                
                if (m_leftJoystickPosition.y > 0.15f || m_dpadNorthButtonPress)
                {
                    if (m_practiseMode)
                    {
                        m_settings._objectiveText.value = "";
                    }
                    
                    m_leftRiffleIndex--;
                    entry.TrackTime = timeStep * ++shuffledCounter;
                    m_shuffledCardCount++;
                    AddLeftBucket();
                    m_leftDroppingCard = true;
                    // A north press counts as a full push. For example, with a range of 5 and a
                    // stick value of 0.6, the curve is read at 3.
                    float stickAmount = m_dpadNorthButtonPress ? 1f : m_leftJoystickPosition.y;
                    float movPercent = m_moveAmount * stickAmount;
                    float riffleSpeed = m_settings.m_controllerShuffleSpeedCurve.Evaluate(Mathf.Clamp(movPercent, 0f, m_moveAmount));
                    
                    yield return new WaitForSeconds(timeStep);

                    if (!m_leftDroppingCard)
                    {
                        m_leftDroppingCard = true;
                    }
                    m_leftDroppingCard = false;

                    // Holds until the curve interval has elapsed; the interval may only get
                    // shorter, never longer.
                    float t = 0;
                    while (true)
                    {
                        t += Time.deltaTime;
                        if (t >= riffleSpeed)
                        {
                            break;
                        }

                        float currentTime = m_settings.m_controllerShuffleSpeedCurve.Evaluate(Mathf.Clamp(movPercent, 0f, m_moveAmount));
                        if (currentTime < riffleSpeed)
                        {
                            riffleSpeed = currentTime;
                        }
                        yield return null;
                    }
                }

                m_leftDroppingCard = false;
                
                // The index is decremented only when a drop happens, so this loop ends exactly
                // when the last left card has dropped.
                if (m_leftRiffleIndex == 0)
                {
                    break;
                }

                yield return null;
            }
        }
        else if(!m_controllerInputDevice)
        {
            // The check comes after the decrement, so this path expects at least one card in the
            // left half when it starts.
            do
            {
                m_leftRiffleIndex--;
                
                entry.TrackTime = timeStep * ++shuffledCounter;
                m_shuffledCardCount++;
                AddLeftBucket();
                m_leftDroppingCard = true;
                yield return new WaitForSeconds(timeStep);
                
                // A left drop clears the flag so shared buckets layer with the left sheet on top.
                if (m_lastDroppedRight)
                {
                    m_lastDroppedRight = false;
                }

                m_leftDroppingCard = false;
                yield return new WaitForSeconds(automaticShuffleSpeed);
            } while (m_leftRiffleIndex != 0);
        }
    }

    /// <summary>
    /// On mouse and touch, an upward drag drops one right card per step, with the interval read
    /// from the mouse or touch curve. On gamepad, the right half drops on its own at the configured
    /// automatic speed.
    /// </summary>
    private IEnumerator RightDeckRiffle()
    {
        TrackEntry entry = m_rightAnimState.SetAnimation(0, m_settings.m_riffleAnim, false);
        entry.TimeScale = 0f;
        float timeStep = entry.AnimationEnd/52f;
        int shuffledCounter = 0;
        entry.TrackTime = timeStep * shuffledCounter;
        
        float automaticShuffleSpeed = m_controllerInputDevice ? m_settings.m_automaticRiffleSpeed : 0f;
        
        if(!m_controllerInputDevice)
        {
            m_interaction.ActivateScrolled(0, m_moveAmount + 1, 0, 0, false);
            while (true)
            {
                if (m_interaction.hasPressed && !m_automaticMovementStart)
                {
                    m_automaticMovementStart = true;
                    if (m_practiseMode)
                    {
                        m_settings._objectiveText.value = "";
                    }
                }

                // Re-arms the drag interaction whenever it is released or inactive, so each new
                // drag starts from its own origin.
                if (m_interaction.hasReleased || !m_interaction.isActive)
                {
                    m_interaction.Deactivate();
                    m_interaction.ActivateScrolled(0, m_moveAmount + 1, 0, 0, false);
                }
                
                if (m_interaction.hasPressed && m_interaction.y > 0f)
                {
                    if(m_practiseMode)
                    {
                        m_settings._objectiveText.value = "";
                    }
                    
                    m_rightRiffleIndex--;
                    entry.TrackTime = timeStep * ++shuffledCounter;
                    m_shuffledCardCount++;
                    AddRightBucket();
                    m_rightDroppingCard = true;
                    // The drag height is clamped to the range before the curve lookup. For
                    // example, a drag of 7 with a range of 5 reads the curve at 5.
                    float dragPos = Mathf.Clamp(m_interaction.y, 0f, m_moveAmount);
                    float riffleSpeed = !m_touchInput ? m_settings.m_mouseShuffleSpeedCurve.Evaluate(dragPos) : m_settings.m_touchShuffleSpeedCurve.Evaluate(dragPos);
                    yield return new WaitForSeconds(timeStep);
                    
                    if (!m_lastDroppedRight)
                    {
                        m_lastDroppedRight = true;
                    }
                    
                    m_rightDroppingCard = false;

                    // Reads the drag again every frame while waiting and keeps the smallest
                    // interval seen. If the curve falls with distance, dragging further during the
                    // wait ends it sooner.
                    float t = 0;
                    while (true)
                    {
                        t += Time.deltaTime;
                        if (t >= riffleSpeed)
                        {
                            break;
                        }

                        dragPos = Mathf.Clamp(m_interaction.y, 0f, m_moveAmount);
                        float currentTime = !m_touchInput ? m_settings.m_mouseShuffleSpeedCurve.Evaluate(dragPos) : m_settings.m_touchShuffleSpeedCurve.Evaluate(dragPos);
                        if (currentTime < riffleSpeed)
                        {
                            riffleSpeed = currentTime;
                        }
                        yield return null;
                    }
                }
                m_rightDroppingCard = false;
                
                if (m_rightRiffleIndex == 0)
                {
                    break;
                }

                yield return null;
            }
        }
        else if (m_controllerInputDevice)
        {
            // Like the left automatic path, this expects a non-empty right half on entry because
            // the index is checked only after the first decrement.
            do
            {
                m_rightRiffleIndex--;
                
                entry.TrackTime = timeStep * ++shuffledCounter;
                m_shuffledCardCount++;
                AddRightBucket();
                m_rightDroppingCard = true;
                yield return new WaitForSeconds(timeStep);
                
                if (m_rightDroppingCard)
                {
                    m_rightDroppingCard = false;
                }
                
                m_rightDroppingCard = false;
                yield return new WaitForSeconds(automaticShuffleSpeed);
            } while (m_rightRiffleIndex != 0);
        }
    }

    /// <summary>
    /// Plays the push together animation and returns the left hand skin to the right skeleton. At
    /// the join event it switches to Post and resets the indices so the right skeleton draws the
    /// whole stack, then waits for the end phase and disables the component.
    /// </summary>
    private IEnumerator FinalizeDeck()
    {
        m_leftAnimState.SetAnimation(0, m_settings.m_pushTogetherAnim, false);
        TrackEntry rightEntry = m_rightAnimState.SetAnimation(0, m_settings.m_pushTogetherAnim, false);
        m_showLeftHandSkin = false;

        yield return new WaitForSpineEvent(m_rightAnimState, m_settings.m_joinHalvesEvent, true);
        
        m_shuffleState = ShuffleState.Post;
        m_leftRiffleIndex = 0;
        m_rightRiffleIndex = m_deck.value.Count;
        
        yield return new WaitForSpineAnimationComplete(rightEntry);
        yield return m_settings.techPhaseController.CompletedPhase("end");
        enabled = false;
    }

    /// <summary>
    /// Called after the left index has been decremented and the dropped count incremented. It plays
    /// the sound, records the bucket, scores the streak, moves the card in the deck, prunes states
    /// and updates the display, in that order.
    /// </summary>
    private void AddLeftBucket()
    {
        m_settings.m_riffleSfx.Ref<SoundEffect>()?.Play();
        
        int leftCardCount = m_settings.m_leftCardsBottomSkin.Length;
        // For example, with 10 sheets, 52 cards and 13 dropped, 2.5 rounds up to bucket 3.
        int bucketIndex = Mathf.CeilToInt((leftCardCount) * Mathf.InverseLerp(0f, m_deck.value.Count, m_shuffledCardCount));
        bucketIndex = Mathf.Clamp(bucketIndex, 0, leftCardCount);
        if (!m_leftShuffledIndex.Contains(bucketIndex))
        {
            m_leftShuffledIndex.Add(bucketIndex);
        }
        
        UpdateSideStreakAndSuspicion(Side.Left);

        // Deck position of the card being dropped. With 52 cards, the stack going right and the
        // right half at 24, the first left drop (left goes from 28 to 27) gives 52 minus 28 minus
        // 24, which is 0. The right half's positions start at 28.
        int index = m_stackGoRight ? m_deck.value.Count - (m_leftRiffleIndex + 1) - m_rightRiffleIndex : m_deck.value.Count - (m_leftRiffleIndex + 1);
        m_deck.value.ShuffleRiffle(m_shuffledCardCount, index);
        CheckDeck();
        
        if(!m_previewMode)
        {
            m_deckDisplay.ShuffleLeft(m_deck);
        }
    }

    private void AddRightBucket()
    {
        m_settings.m_riffleSfx.Ref<SoundEffect>()?.Play();
        
        int rightCardCount = m_settings.m_rightCardsSkin.Length;
        int bucketIndex = Mathf.CeilToInt((rightCardCount) * Mathf.InverseLerp(0f, m_deck.value.Count, m_shuffledCardCount));
        bucketIndex = Mathf.Clamp(bucketIndex, 0, rightCardCount);
        if (!m_rightShuffledIndex.Contains(bucketIndex))
        {
            m_rightShuffledIndex.Add(bucketIndex);
        }

        UpdateSideStreakAndSuspicion(Side.Right);
        
        // Mirrors the left formula with the roles swapped. For example, with the stack going right
        // and the right index dropping from 24 to 23, the position is 52 minus 24, which is 28.
        int index = m_stackGoRight ? m_deck.value.Count - (m_rightRiffleIndex + 1) : m_deck.value.Count - (m_rightRiffleIndex + 1) - m_leftRiffleIndex;
        m_deck.value.ShuffleRiffle(m_shuffledCardCount, index);
        CheckDeck();
        
        if(!m_previewMode)
        {
            m_deckDisplay.ShuffleRight(m_deck);
        }
    }

    /// <summary>
    /// In EndOfClump mode, the finished clump is scored when the side changes. In the other modes,
    /// the running length is scored on every card. For example, drops L, L, R score 1, 2, 1 per
    /// card; in EndOfClump mode they score 0 on the first L (from Neither) and 2 on the R.
    /// </summary>
    private void UpdateSideStreakAndSuspicion(Side nextSide)
    {
        // if end of clump, check current streak before adding next card
        if (m_settings.m_suspicionMode == PileUnpileSettings.SuspicionMode.EndOfClump && m_currentStreakSide != nextSide)
        {
            SuspicionRaise(m_sameSideStreak);
        }
        
        m_sameSideStreak = m_currentStreakSide == nextSide ? m_sameSideStreak + 1 : 1;
        m_currentStreakSide = nextSide;

        if (m_settings.m_suspicionMode != PileUnpileSettings.SuspicionMode.EndOfClump)
        {
            SuspicionRaise(m_sameSideStreak);
        }
    }
    
    /// <summary>
    /// Scans the shuffled region, whose size is the deck count minus both remaining halves, from
    /// high index to low, skipping its highest index. If position 0 is tracked, a tracked or
    /// stacked card loses its state when the card below it is neither tracked nor stacked.
    /// Otherwise, it loses its state when the card above it is None.
    /// </summary>
    private void CheckDeck()
    {
        for (int i = m_deck.value.Count - m_rightRiffleIndex - m_leftRiffleIndex -1; i >= 0; i--)
        {
            if (i + 1 < m_deck.value.Count - m_rightRiffleIndex - m_leftRiffleIndex)
            {
                if (m_deck.value[i].cardState == CardState.Tracked
                 || m_deck.value[i].cardState == CardState.Stacked)
                {
                    if (m_deck.value[0].cardState == CardState.Tracked)
                    {
                        if (i > 0 &&
                            (
                                m_deck.value[i - 1].cardState != CardState.Tracked &&
                                m_deck.value[i - 1].cardState != CardState.Stacked))
                        {
                            m_deck.value[i].SetState(CardState.None);
                        }
                    }
                    else
                    {
                        if (m_deck.value[i + 1].cardState == CardState.None)
                        {
                            m_deck.value[i].SetState(CardState.None);
                        }
                    }
                }
            }
        }
    }

    #region suspicion

    /// <summary>
    /// Chooses the curve for the current mode and reads it at the clump size. An unmatched mode or
    /// a result of zero or less adds no suspicion.
    /// </summary>
    private void SuspicionRaise(int clumpSize)
    {
        Debug.Log($"PileUnpile clump of {clumpSize}");
        AnimationCurve curve = null;
        switch (m_settings.m_suspicionMode)
        {
            case PileUnpileSettings.SuspicionMode.EndOfClump:
                curve = m_settings.m_endOfClumpSuspicionCurve;
                break;
            case PileUnpileSettings.SuspicionMode.PerCard:
                curve = m_settings.m_perCardSuspicionCurve;
                break;
            case PileUnpileSettings.SuspicionMode.Rewarding:
                curve = m_settings.m_rewardingSuspicionCurve;
                break;
        }

        if (curve is null)
        {
            return;
        }
        
        float suspicionAmount = curve.Evaluate(clumpSize);
        
        if (suspicionAmount <= 0f)
        {
            return;
        }

        suspicionSystem.Mistake(suspicionAmount);
    }
    #endregion

    /// <summary>
    /// Neither is only the starting streak side, so the first dropped card always starts a new
    /// streak.
    /// </summary>
    private enum Side
    {
        Neither,
        Left,
        Right
    }
}
