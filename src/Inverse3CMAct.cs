/*
 * Runs a three-card shuffle routine in which two Spine-animated hands move card sprites between
 * positions A, B and C, then lets the player pick one card. Run resets the cards, the counters and
 * the hand speed, then plays the start animations. When the right start animation completes, Setup
 * steps through phases gated by techPhaseController. Loop then runs two hand coroutines that pass
 * cards through B and C until the interaction limit is reached, and the final drop lands on A.
 * SwitchAndBet swaps one random pair of cards, waits for a press, picks a skin from the chosen
 * sprite and writes roundResult. Spine events routed to HandleCardDisplayEvent toggle the face and
 * back renderers; during the loops, the loops manage the backs of B and C themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Interactions;
using Spine;
using Spine.Unity;
using UnityEngine;
using AnimationState = Spine.AnimationState;
using Event = Spine.Event;

/// <summary>
/// Play starts only through Run: the Setup coroutine is started from OnStartComplete, which only
/// Run subscribes.
/// </summary>
public class Inverse3CMAct : Technique {

    /// <summary>
    /// Editor buttons that start round 0, either normally or as the cheat-plus-secret
    /// demonstration.
    /// </summary>
    [InspectorButton("Run0", typeof(Inverse3CMAct), false, "Run Round 0", false, null)]
    [InspectorButton("RunShowSecret", typeof(Inverse3CMAct), false, "Run Show Secret", false, null)]
    [SerializeField] BoolVar performedCheat;
    /// <summary>
    /// Set to true only when the picked card's sprite is queenSprite.
    /// </summary>
    [SerializeField] BoolVar roundResult;
    [SerializeField] TechniquePhaseController techPhaseController;

    /// <summary>
    /// Indexed by round and clamped to the last entry, so it needs at least one entry or
    /// currentRoundSettings fails.
    /// </summary>
    [Space, SerializeField] List<RoundSettings> roundSettings;

    /// <summary>
    /// The face sprites are swapped between these renderers to record where each card currently
    /// lies; comparisons at the end read the sprite, not the renderer.
    /// </summary>
    [Space, SerializeField] SpriteRenderer cardA;
    [SerializeField] SpriteRenderer cardB;
    [SerializeField] SpriteRenderer cardC;
    /// <summary>
    /// Card-back renderers. The loops enable them for B and C while a card lies face down there.
    /// </summary>
    [SerializeField] SpriteRenderer cardBackA;
    [SerializeField] SpriteRenderer cardBackB;
    [SerializeField] SpriteRenderer cardBackC;
    /// <summary>
    /// Pressable targets over the three cards. They are active only while SwitchAndBet waits for
    /// the pick.
    /// </summary>
    [SerializeField] InteractionController interactionA;
    [SerializeField] InteractionController interactionB;
    [SerializeField] InteractionController interactionC;

    /// <summary>
    /// queenSprite is the winning card. spadesSprite also replaces every card when a loss is
    /// guaranteed.
    /// </summary>
    [SerializeField] Sprite queenSprite;
    [SerializeField] Sprite spadesSprite;

    /// <summary>
    /// Skins are looked up by these names and applied to both skeletons once the pick is known.
    /// </summary>
    [SerializeField, SpineSkin(dataField = "rightSkeletonAnim")]
    string queenSkin;
    [SerializeField, SpineSkin(dataField = "rightSkeletonAnim")]
    string spadesSkin;
    [SerializeField, SpineSkin(dataField = "rightSkeletonAnim")]
    string clubsSkin;
    [SerializeField, SpineSkin(dataField = "rightSkeletonAnim")]
    string startSkin;

    /// <summary>
    /// Cached in Awake so that each enable and each Run can restore the starting layout after the
    /// sprites have been shuffled.
    /// </summary>
    Sprite initialA;
    Sprite initialB;
    Sprite initialC;

    /// <summary>
    /// The sprite each hand is currently carrying between a grab and the next drop.
    /// </summary>
    Sprite leftCard;
    Sprite rightCard;

    Sprite targetCard;

    /// <summary>
    /// Event names emitted by the hand animations. HandleCardDisplayEvent matches them, and the
    /// loops await HideB, HideC, ShowBBack and ShowCBack.
    /// </summary>
    const string HideA = "Hide_A";
    const string ShowABack  = "Show_A_Back";
    const string ShowAFace = "Show_A_Face";

    const string HideB = "Hide_B";
    const string ShowBBack = "Show_B_Back";
    const string ShowBFace = "Show_B_Face";

    const string HideC = "Hide_C";
    const string ShowCBack = "Show_C_Back";
    const string ShowCFace = "Show_C_Face";

    const string Mistake = "Mistake";

    public override string TechniqueName => "Inverse3CM";

    [Space, Header("Animations")]
    [SerializeField] SkeletonAnimation leftSkeletonAnim;
    AnimationState _leftAnimState;
    /// <summary>
    /// Resolved lazily and cached on first use.
    /// </summary>
    AnimationState leftAnimState => _leftAnimState ?? (_leftAnimState = leftSkeletonAnim.AnimationState);
    [SerializeField, SpineAnimation(dataField = "leftSkeletonAnim")] string leftStart;
    [SerializeField, SpineAnimation(dataField = "leftSkeletonAnim")] string leftInitialGrab;
    [SerializeField, SpineAnimation(dataField = "leftSkeletonAnim")] string leftShowCards;
    [SerializeField, SpineAnimation(dataField = "leftSkeletonAnim")] string leftSecondDrop;
    [SerializeField, SpineAnimation(dataField = "leftSkeletonAnim")] string leftGrab;
    [SerializeField, SpineAnimation(dataField = "leftSkeletonAnim")] string leftDrop;
    [SerializeField, SpineAnimation(dataField = "leftSkeletonAnim")] string leftStop;
    [SerializeField, SpineAnimation(dataField = "leftSkeletonAnim")] string leftFinalDrop;
    [SerializeField, SpineAnimation(dataField = "leftSkeletonAnim")] string leftSwapAB;
    [SerializeField, SpineAnimation(dataField = "leftSkeletonAnim")] string leftSwapBC;
    [SerializeField, SpineAnimation(dataField = "leftSkeletonAnim")] string leftSwapCA;
    [SerializeField, SpineAnimation(dataField = "leftSkeletonAnim")] string leftSelectA;
    [SerializeField, SpineAnimation(dataField = "leftSkeletonAnim")] string leftSelectB;

    [Space, SerializeField] SkeletonAnimation rightSkeletonAnim;
    AnimationState _rightAnimState;
    AnimationState rightAnimState => _rightAnimState ?? (_rightAnimState = rightSkeletonAnim.AnimationState);
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightStart;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightInitialGrab;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightMoveToGrabCentre;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightShowCards;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightFirstDrop;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightDrop;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightGrab;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightStop;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightFinalDrop;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightSwapAB;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightSwapBC;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightSwapCA;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightBetOnA;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightBetOnB;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightBetOnC;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightShowA;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightShowB;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightShowC;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightHideA;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightHideB;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightHideC;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightSelectB;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightSelectC;
    [SerializeField, SpineAnimation(dataField = "rightSkeletonAnim")] string rightShowSecret;

    Vector3 lastMousePosition;

    /// <summary>
    /// Each field holds the innermost coroutine of its hand's recursive chain. It is reassigned on
    /// every recursion and set to null when the chain ends, so isLooping stays true until both
    /// chains finish.
    /// </summary>
    Coroutine leftLoop;
    Coroutine rightLoop;

    /// <summary>
    /// Set by whichever hand reaches the interaction limit. The other hand, paused or about to
    /// pause, then plays its stop animation instead of grabbing.
    /// </summary>
    bool deliberateStop;

    /// <summary>
    /// Example: with 3 entries, round 5 reads index 2 and round 1 reads index 1.
    /// </summary>
    RoundSettings currentRoundSettings => roundSettings[Mathf.Min(roundIndex, roundSettings.Count - 1)];
    bool isLooping => leftLoop != null || rightLoop != null;

    [Serializable]
    private struct RoundSettings {
        [SerializeField, Range(0, 20)] public int maxInteractionCount;
        /// <summary>
        /// maxHandSpeed is at least 1, so setting handSpeed to 1 is never clamped lower.
        /// </summary>
        [SerializeField, Range(1, 5)] public float maxHandSpeed;
        [SerializeField, Range(0, 1)] public float handSpeedIncrement;
    }

    float _handSpeed;

    /// <summary>
    /// Setting the speed also writes both TimeScales, which resumes a hand paused at TimeScale 0.
    /// Example: with increment 0.25 and max 2, successive drops give 1.25, 1.5, 1.75, 2, then stay
    /// at 2.
    /// </summary>
    float handSpeed {
        get => _handSpeed;
        set {
            rightAnimState.TimeScale =
                leftAnimState.TimeScale = _handSpeed = Mathf.Min(value, currentRoundSettings.maxHandSpeed);
        }
    }

    /// <summary>
    /// Shared by both hands: each drop adds one, so the limit counts drops from either side.
    /// </summary>
    int interactionCount;

    int roundIndex;

    /// <summary>
    /// Handshake flags. Each hand sets the other's flag after dropping, which lets the other hand
    /// continue past its grab point; the receiver clears the flag once it consumes it.
    /// </summary>
    bool continueLeft;
    bool continueRight;

    private void Awake() {
        initialA = cardA.sprite;
        initialB = cardB.sprite;
        initialC = cardC.sprite;
    }

    /// <summary>
    /// Freezes both skeletons on the start animation in the start skin and shows all faces with the
    /// backs hidden. Run later unfreezes them through handSpeed.
    /// </summary>
    protected override void _OnEnable() {
        leftSkeletonAnim.Initialize(false);
        rightSkeletonAnim.Initialize(false);

        leftSkeletonAnim.Skeleton.SetSkin(startSkin);
        rightSkeletonAnim.Skeleton.SetSkin(startSkin);

        // TimeScale 0 followed by Update(0) applies the first frame of the start pose immediately
        // and holds it there.
        leftAnimState.TimeScale = 0;
        rightAnimState.TimeScale  = 0;

        leftAnimState.SetAnimation(0, leftStart, false);
        rightAnimState.SetAnimation(0, rightStart, false);
        leftSkeletonAnim.skeleton.SetSlotsToSetupPose();
        rightSkeletonAnim.skeleton.SetSlotsToSetupPose();

        leftSkeletonAnim.Update(0);
        rightSkeletonAnim.Update(0);

        cardA.sprite = initialA;
        cardB.sprite = initialB;
        cardC.sprite = initialC;

        cardA.enabled = true;
        cardBackA.enabled = false;
        cardB.enabled = true;
        cardBackB.enabled = false;
        cardC.enabled = true;
        cardBackC.enabled = false;
    }

    /// <summary>
    /// Removes the handlers that Run adds.
    /// </summary>
    protected override void _OnDisable() {
        leftAnimState.Event -= HandleCardDisplayEvent;
        rightAnimState.Event -= HandleCardDisplayEvent;
    }

    void Run0() {
        Run(false, 0, false, false);
    }

    void RunShowSecret() {
        Run(true, 0, false, true);
    }

    bool isCheating;
    bool guaranteeLoss;

    bool m_demonstrateSecret;

    /// <summary>
    /// Resets every per-run field before any coroutine reads it. Round settings come from
    /// roundSettings via round, and the cheat flag decides how the cards are laid out in Setup.
    /// </summary>
    public void Run(bool performCheat, int round, bool _guaranteeLoss, bool demonstrateSecret) {
        enabled = true;
        isCheating = performCheat;
        roundIndex = round;
        guaranteeLoss = _guaranteeLoss;

        m_demonstrateSecret = demonstrateSecret;

        // This combination is only logged; the run still goes ahead.
        if (m_demonstrateSecret && !isCheating) {
            Debug.LogError("Showing secret in Inverse3CM but not cheating...");
        }

        // Routes animation events from both hands to the card renderers for this run.
        leftAnimState.Event += HandleCardDisplayEvent;
        rightAnimState.Event += HandleCardDisplayEvent;
        cardA.sprite = initialA;
        cardB.sprite = initialB;
        cardC.sprite = initialC;

        targetCard = cardB.sprite;

        interactionCount = 0;
        deliberateStop = false;
        continueLeft = false;
        continueRight = false;
        performedCheat.value = false;

        // Restores both TimeScales from the 0 set in _OnEnable, or from a pause left by a previous
        // loop.
        handSpeed = 1f;

        interactionA.Deactivate();
        interactionB.Deactivate();
        interactionC.Deactivate();

        leftAnimState.SetAnimation(0, leftStart, false);
        // Setup starts only after the right start animation finishes; the left start plays
        // alongside it.
        rightAnimState.SetAnimation(0, rightStart, false).Complete += OnStartComplete;
    }

    private void OnStartComplete(TrackEntry trackEntry) {
        // Unsubscribes first so the same track entry cannot start Setup twice.
        trackEntry.Complete -= OnStartComplete;
        StartCoroutine(Setup());
    }

    /// <summary>
    /// Each CompletedPhase yield waits for the phase controller before the next animation plays.
    /// </summary>
    IEnumerator Setup() {
        yield return techPhaseController.CompletedPhase("start");
        var rightInit = rightAnimState.SetAnimation(0, rightInitialGrab, false);
        yield return new WaitForSpineAnimationComplete(rightInit);

        yield return techPhaseController.CompletedPhase("pick1");
        // The move-to-centre wait is created now but awaited only after pick3, so this move
        // overlaps the left hand's initial grab.
        var rightMoveTrack = rightAnimState.SetAnimation(0, rightMoveToGrabCentre, false);
        var waitForMoveToCentreComplete = new WaitForSpineAnimationComplete(rightMoveTrack);

        yield return techPhaseController.CompletedPhase("pick2");
        var leftInit = leftAnimState.SetAnimation(0, leftInitialGrab, false);
        yield return new WaitForSpineAnimationComplete(leftInit);


        yield return techPhaseController.CompletedPhase("pick3");
        yield return waitForMoveToCentreComplete;

        leftAnimState.SetAnimation(0, leftShowCards, false);
        var rightshowTrack = rightAnimState.SetAnimation(0, rightShowCards, false);
        yield return new WaitForSpineAnimationComplete(rightshowTrack);


        // Example with starting sprites A=a, B=b, C=c: the normal layout gives A=c, B=b, C=a and
        // the right hand holds c; the cheat layout gives A=b, B=c, C=a and the right hand holds b.
        if (isCheating) SetInitialCardsWithSwap();
        else SetInitialCards();

        yield return techPhaseController.CompletedPhase("show-cards");

        // wait
        yield return new WaitForSeconds(1f);

        // The right hand drops first, and the left hand's drop waits for it to finish.
        var rightFirstTrack = rightAnimState.SetAnimation(0, rightFirstDrop, false);
        yield return new WaitForSpineAnimationComplete(rightFirstTrack);
        var leftSecondTrack = leftAnimState.SetAnimation(0, leftSecondDrop, false);
        yield return new WaitForSpineAnimationComplete(leftSecondTrack);

        // The secret branch shows the queen skin on the right hand, completes its phase, disables
        // the component and ends without running the loops or the bet.
        if (m_demonstrateSecret) {
            rightSkeletonAnim.Skeleton.SetSkin(queenSkin);

            var rightSecretShowTrack = rightAnimState.SetAnimation(0, rightShowSecret, false);
            yield return new WaitForSpineAnimationComplete(rightSecretShowTrack);
            yield return techPhaseController.CompletedPhase("demonstrate-secret");
            enabled = false;
            yield break;
        }

        yield return techPhaseController.CompletedPhase("place-cards");
        yield return StartCoroutine(Loop());
    }

    /// <summary>
    /// Runs both hands at once and polls each frame until both chains have cleared their fields.
    /// </summary>
    IEnumerator Loop() {
        leftLoop = StartCoroutine(LeftLoop());
        rightLoop = StartCoroutine(RightLoop());

        while (isLooping) yield return null;

        yield return StartCoroutine(SwitchAndBet());
    }

    /// <summary>
    /// One left cycle: grab from B, drop onto C, then recurse. At the HideB event it pauses until
    /// the right hand has dropped or a stop is requested.
    /// </summary>
    IEnumerator LeftLoop() {
        var entry = leftAnimState.SetAnimation(0, leftGrab, false);
        yield return new WaitForSpineEvent(leftAnimState, HideB);
        // Pausing by TimeScale freezes the left animation mid-grab. The right hand's handSpeed
        // change resumes it before it sets continueLeft.
        if (!continueLeft && !deliberateStop) leftAnimState.TimeScale = 0;
        while (!continueLeft && !deliberateStop) {
            yield return null;
        }

        // The limit was reached by the right hand, so the left hand plays its stop animation and
        // ends its chain.
        if (deliberateStop) {
            entry = leftAnimState.SetAnimation(0, leftStop, false);
            yield return new WaitForSpineAnimationComplete(entry);
            leftLoop = null;
            yield break;
        }


        continueLeft = false;
        // The left hand takes whatever sprite currently lies on B.
        leftCard = cardB.sprite;
        cardBackB.enabled = false;

        yield return new WaitForSpineAnimationComplete(entry);
        entry = leftAnimState.SetAnimation(0, leftDrop, false);
        interactionCount++;

        // Example with a limit of 3: right drop 1, left drop 2, right drop 3, so the right hand
        // makes the final drop onto A. Setting handSpeed to 1 also resumes a paused hand so it can
        // reach its stop animation.
        if (interactionCount >= currentRoundSettings.maxInteractionCount) {
            deliberateStop = true;
            handSpeed = 1;

            entry = leftAnimState.SetAnimation(0, leftFinalDrop, false);
            yield return new WaitForSpineAnimationComplete(entry);
            cardA.sprite = leftCard;

            leftLoop = null;
            yield break;
        }

        // Speeding up before setting continueRight also resets the right TimeScale, which unpauses
        // the right hand if it is waiting at HideC.
        handSpeed += currentRoundSettings.handSpeedIncrement;
        continueRight = true;

        // The carried card lands on C face down. The event handler leaves C's back alone while
        // looping, so the back is shown here.
        yield return new WaitForSpineEvent(leftAnimState, ShowCBack);
        cardC.sprite = leftCard;
        cardBackC.enabled = true;

        yield return new WaitForSpineAnimationComplete(entry);
        // The field is replaced by the nested run, and the outer run ends once it finishes.
        leftLoop = StartCoroutine(LeftLoop());
        yield return leftLoop;
    }

    /// <summary>
    /// One right cycle: drop the carried card onto B, grab from C, then recurse. It starts with a
    /// drop because Setup leaves the right hand holding a card.
    /// </summary>
    IEnumerator RightLoop() {
        var entry = rightAnimState.SetAnimation(0, rightDrop, false);
        interactionCount++;
        // With maxInteractionCount 0 or 1, this first drop already ends the shuffle and puts
        // rightCard on A.
        if (interactionCount >= currentRoundSettings.maxInteractionCount) {
            deliberateStop = true;
            handSpeed = 1;
            entry = rightAnimState.SetAnimation(0, rightFinalDrop, false);
            yield return new WaitForSpineAnimationComplete(entry);
            cardA.sprite = rightCard;
            rightLoop = null;
            yield break;
        }

        // Same handshake as the left hand: speeding up unpauses the left animation, then the flag
        // releases it.
        handSpeed += currentRoundSettings.handSpeedIncrement;
        continueLeft = true;

        yield return new WaitForSpineEvent(rightAnimState, ShowBBack);
        cardB.sprite = rightCard;
        cardBackB.enabled = true;

        yield return new WaitForSpineAnimationComplete(entry);

        entry = rightAnimState.SetAnimation(0, rightGrab, false);
        // Waits at HideC for the left hand to drop onto C before taking that card.
        yield return new WaitForSpineEvent(rightAnimState, HideC);
        if (!continueRight && !deliberateStop) rightAnimState.TimeScale = 0;
        while (!continueRight && !deliberateStop) {
            yield return null;
        }

        if (deliberateStop) {
            entry = rightAnimState.SetAnimation(0, rightStop, false);
            yield return new WaitForSpineAnimationComplete(entry);
            rightLoop = null;
            yield break;
        }

        continueRight = false;
        rightCard = cardC.sprite;
        cardBackC.enabled = false;

        yield return new WaitForSpineAnimationComplete(entry);

        rightLoop = StartCoroutine(RightLoop());
        yield return rightLoop;
    }

    /// <summary>
    /// Picks one of three pairs at random: 0 swaps A and B, 1 swaps B and C, 2 swaps C and A. It
    /// then waits for the player's pick, sets skins and the result, and plays the reveal.
    /// </summary>
    IEnumerator SwitchAndBet() {
        int switchIndex = UnityEngine.Random.Range(0, 3);

        switch (switchIndex) {
            case 0:
                var left = leftAnimState.SetAnimation(0, leftSelectA, false);
                // Both select animations run together, and the swap starts only after both have
                // completed.
                var leftWait = new WaitForSpineAnimationComplete(left);
                var right = rightAnimState.SetAnimation(0, rightSelectB, false);
                var rightWait = new WaitForSpineAnimationComplete(right);

                yield return leftWait;
                yield return rightWait;

                // Only the left swap is awaited; the sprites are exchanged after it ends, so the
                // faces match the new positions.
                rightAnimState.SetAnimation(0, rightSwapAB, false);
                left = leftAnimState.SetAnimation(0, leftSwapAB, false);
                yield return new WaitForSpineAnimationComplete(left);

                var t = cardA.sprite;
                cardA.sprite = cardB.sprite;
                cardB.sprite = t;
                break;

            case 1:
                left = leftAnimState.SetAnimation(0, leftSelectB, false);
                leftWait = new WaitForSpineAnimationComplete(left);
                right = rightAnimState.SetAnimation(0, rightSelectC, false);
                rightWait = new WaitForSpineAnimationComplete(right);

                yield return leftWait;
                yield return rightWait;


                rightAnimState.SetAnimation(0, rightSwapBC, false);
                left = leftAnimState.SetAnimation(0, leftSwapBC, false);
                yield return new WaitForSpineAnimationComplete(left);

                t = cardB.sprite;
                cardB.sprite = cardC.sprite;
                cardC.sprite = t;
                break;

            case 2:
                left = leftAnimState.SetAnimation(0, leftSelectA, false);
                leftWait = new WaitForSpineAnimationComplete(left);
                right = rightAnimState.SetAnimation(0, rightSelectC, false);
                rightWait = new WaitForSpineAnimationComplete(right);

                yield return leftWait;
                yield return rightWait;

                rightAnimState.SetAnimation(0, rightSwapCA, false);
                left = leftAnimState.SetAnimation(0, leftSwapCA, false);
                yield return new WaitForSpineAnimationComplete(left);

                t = cardC.sprite;
                cardC.sprite = cardA.sprite;
                cardA.sprite = t;
                break;
        }

        // Every card becomes the spades sprite, so the comparison below tests spades against the
        // queen.
        if (guaranteeLoss) {
            cardA.sprite = spadesSprite;
            cardB.sprite = spadesSprite;
            cardC.sprite = spadesSprite;
        }

        yield return techPhaseController.CompletedPhase("mix-up");

        // Flushing clears earlier presses before activation, so only a press made now counts.
        interactionA.FlushState();
        interactionB.FlushState();
        interactionC.FlushState();

        interactionA.Activate(InteractionFlags.Pressed);
        interactionB.Activate(InteractionFlags.Pressed);
        interactionC.Activate(InteractionFlags.Pressed);

        Sprite sprite;

        // Polled once per frame. If several presses are seen in one frame, A wins over B and B
        // wins over C, and the other two are deactivated.
        while (true) {
            if (interactionA.HasPressed) {
                interactionB.Deactivate();
                interactionC.Deactivate();
                sprite = cardA.sprite;
                break;
            }
            if (interactionB.HasPressed) {
                interactionA.Deactivate();
                interactionC.Deactivate();
                sprite = cardB.sprite;
                break;
            }
            if (interactionC.HasPressed) {
                interactionA.Deactivate();
                interactionB.Deactivate();
                sprite = cardC.sprite;
                break;
            }

            yield return null;
        }

        // Any sprite other than queen or spades gets the clubs skin.
        bool res = sprite == queenSprite;
        string selectedSkin =
            res ? queenSkin : sprite == spadesSprite ? spadesSkin : clubsSkin;
        rightSkeletonAnim.Skeleton.SetSkin(rightSkeletonAnim.Skeleton.Data.FindSkin(selectedSkin));
        leftSkeletonAnim.Skeleton.SetSkin(leftSkeletonAnim.Skeleton.Data.FindSkin(selectedSkin));

        roundResult.value = res;
        // only need one set of interactions
        if (interactionA.HasPressed) {
            rightAnimState.SetAnimation(0, rightBetOnA, false);
            rightAnimState.AddAnimation(0, rightShowA, false, 0f);
            var hide = rightAnimState.AddAnimation(0, rightHideA, false, 0f);
            yield return new WaitForSpineAnimationComplete(hide);
            enabled = false;
        }
        else if (interactionB.HasPressed) {
            rightAnimState.SetAnimation(0, rightBetOnB, false);
            rightAnimState.AddAnimation(0, rightShowB, false, 0f);
            var hide = rightAnimState.AddAnimation(0, rightHideB, false, 0f);
            yield return new WaitForSpineAnimationComplete(hide);
            enabled = false;
        }
        else if (interactionC.HasPressed) {
            rightAnimState.SetAnimation(0, rightBetOnC, false);
            rightAnimState.AddAnimation(0, rightShowC, false, 0f);
            var hide = rightAnimState.AddAnimation(0, rightHideC, false, 0f);
            yield return new WaitForSpineAnimationComplete(hide);
            enabled = false;
        }

        // The result phase is reported after the reveal animation.
        yield return techPhaseController.CompletedPhase("result");
    }

    /// <summary>
    /// Maps each animation event name to face and back visibility. Unknown names, including
    /// Mistake, fall through with no change.
    /// </summary>
    void HandleCardDisplayEvent(TrackEntry trackEntry, Event e) {
        var str = e.Data.Name;

        switch (str) {
            case HideA:
                cardA.enabled = false;
                cardBackA.enabled = false;
                break;

            case HideB:
                cardB.enabled = false;
                // During the loops, the B and C backs are set by the loops at the moment a card
                // changes hands, so the handler only hides the face here.
                if (isLooping) break;
                cardBackB.enabled = false;

                break;

            case HideC:
                cardC.enabled = false;
                if (isLooping) break;
                cardBackC.enabled = false;
                break;

            case ShowABack:
                cardA.enabled = false;
                cardBackA.enabled = true;
                break;

            case ShowBBack:
                cardB.enabled = false;
                if (isLooping) break;
                cardBackB.enabled = true;
                break;

            case ShowCBack:
                cardC.enabled = false;
                if (isLooping) break;
                cardBackC.enabled = true;
                break;

            case ShowAFace:
                cardA.enabled = true;
                cardBackA.enabled = false;
                break;

            case ShowBFace:
                cardB.enabled = true;
                cardBackB.enabled = false;
                break;

            case ShowCFace:
                cardC.enabled = true;
                cardBackC.enabled = false;
                break;
        }
    }
    /// <summary>
    /// Swaps A and C and hands the new A sprite to the right hand, which drops it first in
    /// RightLoop.
    /// </summary>
    void SetInitialCards() {
        var t = cardA.sprite;
        cardA.sprite = cardC.sprite;
        cardC.sprite = t;

        rightCard = cardA.sprite;
    }

    /// <summary>
    /// Rotates the sprites so that A takes B's, B takes C's and C takes A's, then hands the new A
    /// sprite to the right hand.
    /// </summary>
    void SetInitialCardsWithSwap() {
        var t = cardA.sprite;
        cardA.sprite = cardB.sprite;
        cardB.sprite = cardC.sprite;
        cardC.sprite = t;

        rightCard = cardA.sprite;
    }
}
