/*
 * Runs an interactive cut in which a hand sweeps back and forth across a deck, and the player
 * presses a button or taps to cut. The cut is scored on whether it lands on a marked card. Run
 * rearranges the deck, builds the cards' display skin from four-card groups and plays the enter
 * animation. When the enter animation completes, the sweep in Update begins. Update moves the
 * hand, snaps the display to a nearby marked card and sets animation times from the hand position;
 * on input it picks a cut animation and card, raises timing feedback and hooks SetCutCard to
 * skeleton updates.
 */
using UnityEngine;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using UnityEngine.InputSystem;
using Fentafen.Audio;
using DG.Tweening;
using AnimationState = Spine.AnimationState;

//Used in combination with MarkerTechniqueAct to mark certain cards, which can then be cut on time. 
public class CuttingMarkedAct : Technique
{
    /// <summary>
    /// Inspector buttons call the test runners below; each builds a fresh deck, marks cards,
    /// shuffles and passes it to Run.
    /// </summary>
    [InspectorButton(nameof(RunWith50AndTwoMarked), typeof(CuttingMarkedAct), false, null, false, null)]
    [InspectorButton(nameof(RunWithFourMarked), typeof(CuttingMarkedAct), false, null, false, null)]
    [InspectorButton(nameof(RunWithOneMarked), typeof(CuttingMarkedAct), false, null, false, null)]
    [SerializeField] private CuttingMarkedSettings m_settings;

    [Space, SerializeField] private SkeletonAnimation cardsSkeletonAnim;
    private AnimationState _cardsAnimState;
    [SerializeField] private SkeletonAnimation handSkeletonAnim;
    private AnimationState _handAnimState;
    [SerializeField] private SkeletonAnimation thumbSkeletonAnim;
    private AnimationState _thumbAnimState;

    [Space, SerializeField] private Interaction touchInteraction;

    [SerializeField] private GameObject m_controllerInputInstruction;

    /// <summary>
    /// -1 matches no ten-card bucket, so the first bucket Update computes always counts as a
    /// change.
    /// </summary>
    private int highlightedCardIndex = -1;
    /// <summary>
    /// NaN stands for not snapped; Mathf.Approximately against NaN is false, so the first snap
    /// always plays the snap sound.
    /// </summary>
    private float snapPosition = float.NaN;

    private bool isPlaying;

    private Cards cards;
    private TrackEntry thumbEntry;
    private TrackEntry handEntry;
    private TrackEntry cardsEntry;

    /// <summary>
    /// Hand position is measured in cards, from 0 to cards.Count; handDirection is +1 or -1.
    /// </summary>
    private float handPosition;
    private float handDirection;

    private int cardIndex;
    private bool isSnapped;

    public override string TechniqueName => "CuttingMarked";

    private bool m_controllerInputDevice;
    private bool m_hasCut;

    private GameplayInputActions m_inputActions;

    private Skin m_handSkin;
    private bool m_showControllerInputInstruction;

    /// <summary>
    /// Animation states are fetched on first use and cached in the backing fields.
    /// </summary>
    private AnimationState cardsAnimState => _cardsAnimState ??= cardsSkeletonAnim.AnimationState;
    private AnimationState handAnimState => _handAnimState ??= handSkeletonAnim.AnimationState;
    private AnimationState thumbAnimState => _thumbAnimState ??= thumbSkeletonAnim.AnimationState;

    private void Awake()
    {
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    private void OnCutPerformed(InputAction.CallbackContext ctx)
    {
        // The |= latches a press until Run or OnEnterComplete clears it, so a press is not lost
        // before Update reads it.
        m_hasCut |= ctx.ReadValueAsButton();
    }

    protected override void _OnEnable()
    {
        InputManager.Instance.RegisterActionMap(m_inputActions.Cutting.Get());
        m_inputActions.Cutting.Cut.performed += OnCutPerformed;
        // The scheme is sampled only here, so switching devices mid-run keeps the earlier choice
        // for the instruction and the paused-tap rule.
        m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
        m_showControllerInputInstruction = false;
    }

    protected override void _OnDisable()
    {
        cardsSkeletonAnim.UpdateComplete -= SetCutCard;
        InputManager.Instance.UnregisterActionMap(m_inputActions.Cutting.Get());
        m_inputActions.Cutting.Cut.performed -= OnCutPerformed;
    }

    private void RunWithOneMarked()
    {
        var cards = new Cards();
        cards.FreshDeck(false);
        cards[0].Mark();
        cards.Shuffle();
        Run(cards);
    }

    private void RunWithFourMarked()
    {
        var cards = new Cards();
        cards.FreshDeck(false);
        cards[0].Mark();
        cards[1].Mark();
        cards[2].Mark();
        cards[3].Mark();
        cards.Shuffle();
        Run(cards);
    }

    private void RunWith50AndTwoMarked()
    {
        var cards = new Cards();
        cards.FreshDeck(false);
        // Taking the last card twice drops the deck's final two cards before two cards are marked.
        cards.Take(cards.Count - 1);
        cards.Take(cards.Count - 1);
        cards[0].Mark();
        cards[1].Mark();
        cards.Shuffle();
        Run(cards);
    }

    public void Run(Cards _cards)
    {
        enabled = true;
        m_hasCut = false;
        
        cards = _cards;

        touchInteraction.Deactivate();

        //Move cut card on the left of the deck to the right
        var moveCutCard = false;
        // The deck needs at least 15 cards, since indexes 0–14 are read. Only the first marked
        // card found there is moved, to a random index from 15 to 34 (the int upper bound is
        // exclusive).
        for (int i = 0; i < 15; i++)
        {
            if (!cards[i].isMarked)
                continue;

            moveCutCard = true;
            var extraCard = cards.Take(i);
            cards.Insert(Random.Range(15, 35), extraCard);
            break;
        }

        //Make sure theres is no card cut on the right side of the deck
        if (!moveCutCard)
        {
            // Runs only when nothing was moved from the left end, and moves only the first marked
            // card found walking down from the top end to index 41.
            for (int i = cards.Count - 1; i > 40; i--)
            {
                if (!cards[i].isMarked)
                    continue;

                var extraCard = cards.Take(i);
                cards.Insert(Random.Range(15, 35), extraCard);
                break;
            }
        }

        touchInteraction.Activate(InteractionType.None, false,false,false );

        //Change skin and theme
        cardsSkeletonAnim.Skeleton.SetSkin(new Skin("displaySkin"));
        var cardsSkeleton = cardsSkeletonAnim.Skeleton;
        for (int i = 0; i < m_settings.cardSkins.Count; i++)
        {
            // cardSkins entry i covers cards i*4 to i*4+3 and gets its marked variant if any
            // existing card in that group is marked. For example, a mark at index 9 gives group 2
            // (cards 8–11) markedCardSkins[2]. markedCardSkins must have at least as many entries
            // as cardSkins.
            var marked = i * 4 + 3 < cards.Count && cards[i * 4 + 3].isMarked ||
                         i * 4 + 2 < cards.Count && cards[i * 4 + 2].isMarked ||
                         i * 4 + 1 < cards.Count && cards[i * 4 + 1].isMarked ||
                         i * 4 < cards.Count && cards[i * 4].isMarked;

            cardsSkeleton.Skin.AddAttachments(cardsSkeleton.Data.FindSkin(marked ? m_settings.markedCardSkins[i] : m_settings.cardSkins[i]));
        }

        cardsSkeleton.Skin.AddAttachments(cardsSkeleton.Data.FindSkin(m_settings.cutSkin));

        // Resetting slots to setup pose makes them show the attachments just added.
        cardsSkeleton.SetSlotsToSetupPose();

        //Initialize
        thumbSkeletonAnim.Initialize(false);
        handSkeletonAnim.Initialize(false);
        cardsSkeletonAnim.Initialize(false);

        // The thumb wears the player's character skin.
        m_handSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", thumbSkeletonAnim.Skeleton);
        thumbSkeletonAnim.Skeleton.SetSkin(m_handSkin);
        thumbSkeletonAnim.Skeleton.SetSlotsToSetupPose();

        //Apply enter animation
        thumbAnimState.Apply(thumbSkeletonAnim.Skeleton);
        thumbAnimState.SetAnimation(0, m_settings.enterAnim, false);

        handAnimState.SetAnimation(0, m_settings.enterAnim, false);

        // Only the cards' enter completion starts the sweep; the hand and thumb enter animations
        // run alongside it with no callback.
        cardsAnimState.SetAnimation(0, m_settings.enterAnim, false).Complete += OnEnterComplete;
    }

    private void OnEnterComplete(TrackEntry trackentry)
    {
        // Clears any cut pressed during the enter animation and re-arms touch. The select
        // animation loops at TimeScale 0, so Update drives its track time directly.
        isPlaying = true;
        m_hasCut = false;
        touchInteraction.Deactivate();
        touchInteraction.Activate(InteractionType.None, false, false, false);
        m_showControllerInputInstruction = m_controllerInputDevice;
        thumbEntry = thumbAnimState.SetAnimation(0, m_settings.selectAnim, true);
        handEntry = handAnimState.SetAnimation(0, m_settings.selectAnim, true);
        thumbEntry.TimeScale = 0f;
        handEntry.TimeScale = 0f;
        handPosition = 0f;
        handDirection = 1f;
    }

    private void Update()
    {
        // The controller hint is hidden while dialogue is showing, even during the sweep.
        var shouldShowInstruction = m_showControllerInputInstruction && !DialogueController.instance.isDialogueShowing;
        m_controllerInputInstruction.SetActive(shouldShowInstruction);
        
        if (!isPlaying)
            return;

        //Update hand position
        handPosition += m_settings.handSpeed * handDirection * Time.deltaTime;

        // Overshoot is reflected off the end. With 52 cards, 53.5 becomes 50.5 and the direction
        // turns backward; at 0, -0.4 becomes 0.4 going forward.
        if (handDirection > 0f && handPosition > cards.Count)
        {
            handPosition = cards.Count - (handPosition - cards.Count);
            handDirection = -1f;
        }

        if (handDirection < 0f && handPosition < 0f)
        {
            handPosition = -handPosition;
            handDirection = 1f;
        }

        //Look for a marked card closest to the hand position
        var foundMarked = -1;
        // Searches outward from the hand's card. At each distance it checks the card ahead in the
        // travel direction before the card behind, so ties go ahead. Indexes are clamped, so the
        // whole deck is covered. For example, with the hand at 20.3 moving forward and marks at 18
        // and 22, distance 2 finds 22 first.
        for (int i = 0; i < cards.Count; i++)
        {
            var card = Mathf.Clamp(Mathf.FloorToInt(handPosition) + i * (int)handDirection, 0, cards.Count - 1);
            if (cards[card].isMarked)
            {
                foundMarked = card;
                break;
            }

            card = Mathf.Clamp(Mathf.FloorToInt(handPosition) - i * (int)handDirection, 0, cards.Count - 1);
            if (cards[card].isMarked)
            {
                foundMarked = card;
                break;
            }
        }

        //Check if the hand is sufficiently close to the marked cards
        bool shouldSnap = foundMarked >= 0 && Mathf.Abs(handPosition - foundMarked) < m_settings.snapDistance;

        //Determine display position, taking snap into consideration
        var displayPosition = shouldSnap ? foundMarked : handPosition;

        // Highlight buckets are ten cards wide; the snap sound plays only when the snapped card
        // changes.
        var highlightIndex = Mathf.FloorToInt(displayPosition / 10f);
        if (shouldSnap && !Mathf.Approximately(snapPosition, displayPosition))
            m_settings.snapSfx.Ref()?.Play();
        isSnapped = shouldSnap;
        snapPosition = shouldSnap ? displayPosition : float.NaN;

        if (highlightIndex != highlightedCardIndex)
        {
            // A bucket change is silent while snapped, so a snap does not sound twice.
            if(!isSnapped)
                m_settings.highlightSfx.Ref()?.Play();

            highlightedCardIndex = highlightIndex;
        }

        //Update animations
        var anim = cardsSkeletonAnim.skeleton.Data.FindAnimation(m_settings.selectAnim);
        
        // The cards follow the snapped display position, while the hand and thumb follow the raw
        // position. Both are mapped linearly onto animation duration: with 52 cards, position 26
        // is half the duration.
        var displayTime = displayPosition / cards.Count * anim.Duration;
        anim.Apply(cardsSkeletonAnim.skeleton, -1f, displayTime, false, null, 1f, MixBlend.Setup, MixDirection.In);

        handEntry.TrackTime = handPosition / cards.Count * handEntry.Animation.Duration;
        thumbEntry.TrackTime = handEntry.TrackTime;
        // Until a cut press or tap is recorded, each frame ends here and the sweep continues.
        if(!m_hasCut && !touchInteraction.hasPressed)
            return;

        // A touch tap while Time.timeScale is 0 is discarded by re-arming touch, and the sweep
        // keeps going; gamepad input skips this check.
        if (!m_controllerInputDevice && touchInteraction.hasPressed && Time.timeScale == 0f)
        {
            touchInteraction.Deactivate();
            touchInteraction.Activate(InteractionType.None, false, false, false);
            return;
        }

        isPlaying = false;
        touchInteraction.Deactivate();
        m_showControllerInputInstruction = false;
        m_settings.cutSfx.Ref()?.Play();

        //Choose the cut animation based on the hand position
        var cutPosition = Mathf.FloorToInt(displayPosition / 4.0f);
        thumbAnimState.SetAnimation(0, m_settings.cutAnim[cutPosition], false);
        handAnimState.SetAnimation(0, m_settings.cutAnim[cutPosition], false);
        cardsAnimState.SetAnimation(0, m_settings.cutAnim[cutPosition], false).Complete += CutComplete;

        //Get the card index based on the cut animation, prioritize marked cards
        cardIndex = Mathf.Min((cutPosition) * 4 + Random.Range(0, 4), cards.Count - 1);
        for (int i = 0; i < 4; i++)
        {
            var index = (cutPosition) * 4 + i;
            if (index >= cards.Count || !cards[index].isMarked)
                continue;

            cardIndex = index;
            break;
        }

        //Give feedback on hit/miss
        if (foundMarked >= 0)
        {
            // Feedback is raised only when the deck holds a marked card. A miss is too early when
            // that card was still ahead of the hand: moving forward at 20 with a mark at 22, (22 −
            // 20) × 1 > 0. Otherwise the miss is too late.
            var passedMarked = (foundMarked - handPosition) * handDirection > 0f;
            (cards[cardIndex].isMarked ? m_settings.feedbackOnTime : passedMarked ? m_settings.feedbackTooEarly : m_settings.feedbackTooLate).Raise();

            // This only ever sets the flag, and only on a miss; it never clears it.
            if (failedTechniqueVar != null && failedTechniqueVar.value == false)
            {
                if(!cards[cardIndex].isMarked)
                    failedTechniqueVar.value = true;
            }
        }

        // SetCutCard then runs after every update of the cards skeleton until _OnDisable removes
        // it.
        cardsSkeletonAnim.UpdateComplete += SetCutCard;
    }

    /// <summary>
    /// Called when the cards' cut animation completes.
    /// </summary>
    private void CutComplete(TrackEntry trackentry)
    {
        enabled = false;
    }

    private void SetCutCard(ISkeletonAnimation skeletonAnimation)
    {
        var skeleton = cardsSkeletonAnim.Skeleton;
        // Points the cut card attachment at the chosen card's atlas region and publishes that card
        // through the settings' cutCard variable.
        skeleton.Skin.GetAttachment("CutMarked/CutCard", "CutCard", skeleton).SetRegion(CardAtlasRegions.instance[cards[cardIndex]]);
        m_settings.cutCard.value = cards[cardIndex];
    }
}
