/*
 * Runs a three-card monte routine with two Spine skeletons, three card sprites with their backs,
 * and a chain of rhythm and press interactions. Run resets the round state and starts Setup, which
 * waits on techPhaseController phases, reads the opening presses and the normal-or-cheat choice,
 * then hands off to Loop. In Loop, LeftLoop and RightLoop move cards between slots A, B and C in
 * lockstep: each pauses its own AnimationState until the other skeleton fires its Mistake event.
 * SwitchAndBet then lets the player swap two slots and has the right skeleton bet on and reveal
 * the slot holding followedCard. Rhythm misses feed the suspicion system, StopDueToMistakes
 * decides whether a miss ends the routine early, and HandleCardDisplayEvent turns Spine events
 * into sprite visibility throughout.
 */
using DG.Tweening;
using Interactions;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using AnimationState = Spine.AnimationState;
using Event = Spine.Event;
using Random = UnityEngine.Random;

public class ThreeCardMonteAct : Technique {
    [InspectorButton(nameof(RunRound0), typeof(ThreeCardMonteAct))]
    [SerializeField]
    private ThreeCardMonteSettings m_settings;
    enum MistakeHandlingMode { EndTechnique, EndTechniqueOnlyIfSuspicionFull, ContinueTechnique }
    [SerializeField] private MistakeHandlingMode mistakeHandlingMode = MistakeHandlingMode.EndTechnique;

    [Space]
    [SerializeField] SpriteRenderer cardA;
    [SerializeField] SpriteRenderer cardB;
    [SerializeField] SpriteRenderer cardC;

    [SerializeField] SpriteRenderer cardBackA;
    [SerializeField] SpriteRenderer cardBackB;
    [SerializeField] SpriteRenderer cardBackC;

    [SerializeField]
    private Interaction interactionA = null;
    [SerializeField]
    private Interaction interactionB = null;
    [SerializeField]
    private Interaction interactionC = null;
    [SerializeField]
    private InteractionController interactionAPress = null;
    [SerializeField]
    private InteractionController interactionBPress = null;
    [SerializeField]
    private InteractionController interactionCPress = null;
    [SerializeField]
    private Interaction interactionNormal = null;
    [SerializeField]
    private Interaction interactionCheat = null;
    [FormerlySerializedAs("interactionLeft")]
    [SerializeField]
    private Interaction interactionEast = null;
    [FormerlySerializedAs("interactionRight")]
    [SerializeField]
    private Interaction interactionWest = null;
    [SerializeField]
    private InteractionController startInteraction = null;
    [SerializeField]
    private GameObject cheatLabel = null;

    [Header("Animations")]
    [SerializeField] SkeletonAnimation leftSkeletonAnim;
    [Space]
    [SerializeField] SkeletonAnimation rightSkeletonAnim;
    [Space]
    [SerializeField, SpineSkin(dataField = nameof(rightSkeletonAnim))] string m_bettingOpponentSkin;

    AnimationState _leftAnimState;
    AnimationState leftAnimState => _leftAnimState ?? (_leftAnimState = leftSkeletonAnim.AnimationState);
    AnimationState _rightAnimState;
    AnimationState rightAnimState => _rightAnimState ?? (_rightAnimState = rightSkeletonAnim.AnimationState);

    /// <summary>
    /// Face sprites captured in Awake and put back into slots A–C on each enable, so every run
    /// starts from the same layout.
    /// </summary>
    Sprite initialA, initialB, initialC;
    /// <summary>
    /// The sprite each skeleton is currently carrying between slots; it is written into a slot's
    /// SpriteRenderer when the drop event fires.
    /// </summary>
    Sprite leftCard, rightCard;
    /// <summary>
    /// Compared by reference: targetCard is slot B's sprite when Run starts, and followedCard is
    /// set by the deal chosen in Setup.
    /// </summary>
    Sprite followedCard, targetCard;

	/// <summary>
	/// Spine event names handled in HandleCardDisplayEvent and awaited by the coroutines; the loops
	/// read the East and West results at the Mistake event.
	/// </summary>
	private const string HideA = "Hide_A";
    private const string ShowABack = "Show_A_Back";
    private const string ShowAFace = "Show_A_Face";

    private const string HideB = "Hide_B";
    private const string ShowBBack = "Show_B_Back";
    private const string ShowBFace = "Show_B_Face";

    private const string HideC = "Hide_C";
    private const string ShowCBack = "Show_C_Back";
    private const string ShowCFace = "Show_C_Face";

    private const string Mistake = "Mistake";

	/// <summary>
	/// Clamps the round to the last configured entry; e.g. with 3 entries, round 5 uses index 2.
	/// The list must hold at least one entry and the round must not be negative, or the index is
	/// out of range.
	/// </summary>
	ThreeCardMonteSettings.RoundSettings currentRoundSettings => m_settings.roundSettings[Mathf.Min(roundIndex, m_settings.roundSettings.Count - 1)];

	float RhythmSignalDuration => m_settings.m_rhythmSignalDuration;

    /// <summary>
    /// Each holds the innermost running instance of its loop, because the loops restart themselves
    /// and reassign the field; isLooping turns false only when both have been cleared.
    /// </summary>
    private Coroutine leftLoop;
    private Coroutine rightLoop;
	/// <summary>
	/// Set by the first loop to reach the interaction limit in its drop half, so the other loop
	/// does not also take that stop path.
	/// </summary>
	bool stopLooping;
	/// <summary>
	/// Set when a loop plays its mistake animation; Loop then disables the technique instead of
	/// going on to the switch phase.
	/// </summary>
	bool m_shouldEndTechnique;

    /// <summary>
    /// Seconds from the start of leftDrop/rightDrop to their Mistake event, and from the
    /// HideB/HideC event to the end of leftGrab/rightGrab; measured once in Awake and summed to
    /// size the rhythm windows.
    /// </summary>
    private float leftMistakeTime;
    private float rightMistakeTime;
    private float leftPostPickupTime;
    private float rightPostPickupTime;

    /// <summary>
    /// Counts resolved East/West windows. countedLeft and countedRight make a window add one only
    /// once, even though both loops check it, and are cleared only when that side's window is
    /// reopened.
    /// </summary>
    private int interactionCount;
    private bool countedLeft;
    private bool countedRight;
    private bool isLooping => leftLoop != null || rightLoop != null;
    private int roundIndex;
    /// <summary>
    /// Copies of the Run arguments, read later by Setup, the two deal methods and SwitchAndBet.
    /// </summary>
    private bool m_explainCheat;
    private bool forcePlayerWin;
    private bool expectCheat;

    /// <summary>
    /// Player skins from SpineSkinSelector, kept so SwitchAndBet can rebuild the display skin after
    /// clearing it.
    /// </summary>
    Skin m_leftSkin, m_rightSkin;

    /// <summary>
    /// Decides whether a miss ends the routine: always, never, or only when the suspicion system
    /// reports that suspicion will be full.
    /// </summary>
    bool StopDueToMistakes {
        get {
            switch (mistakeHandlingMode) {
                case MistakeHandlingMode.ContinueTechnique: return false;
                case MistakeHandlingMode.EndTechnique: return true;
                case MistakeHandlingMode.EndTechniqueOnlyIfSuspicionFull: return suspicionSystem.willSuspicionBeFull;
                default: return false;
            }
        }
    }

    /// <summary>
    /// Measures animation timings once and snapshots the card faces and interaction UIs, so
    /// _OnEnable can restore them on each enable.
    /// </summary>
    private void Awake() {
        leftMistakeTime = SpineUtil.FindEventTime(leftSkeletonAnim, m_settings.leftDrop, Mistake);
        rightMistakeTime = SpineUtil.FindEventTime(rightSkeletonAnim, m_settings.rightDrop, Mistake);

        // Time left in the grab after the card is picked up; e.g. a 1.2 s leftGrab with HideB at
        // 0.4 s gives 0.8 s.
        leftPostPickupTime = leftSkeletonAnim.skeleton.Data.FindAnimation(m_settings.leftGrab).Duration - SpineUtil.FindEventTime(leftSkeletonAnim, m_settings.leftGrab, HideB);
        rightPostPickupTime = rightSkeletonAnim.skeleton.Data.FindAnimation(m_settings.rightGrab).Duration - SpineUtil.FindEventTime(rightSkeletonAnim, m_settings.rightGrab, HideC);

        initialA = cardA.sprite;
        initialB = cardB.sprite;
        initialC = cardC.sprite;

        m_initInteractionAUi = interactionA.ui;
        m_initInteractionBUi = interactionB.ui;
        m_initInteractionCUi = interactionC.ui;
    }

    public override string TechniqueName => "3CM";

    InteractionUI m_initInteractionAUi, m_initInteractionBUi, m_initInteractionCUi;
    
    /// <summary>
    /// Returns the table to its starting state: faces shown, backs hidden, initial sprites back in
    /// place, UIs and interactions reset, and the press controllers flushed and deactivated.
    /// </summary>
    protected override void _OnEnable() {
        cardA.enabled = true;
        cardBackA.enabled = false;
        cardB.enabled = true;
        cardBackB.enabled = false;
        cardC.enabled = true;
        cardBackC.enabled = false;

        leftCard = rightCard = null;

        cardA.sprite = initialA;
        cardB.sprite = initialB;
        cardC.sprite = initialC;

        leftLoop = rightLoop = null;

        cheatLabel.SetActive(false);

        interactionA.SwitchUI(m_initInteractionAUi);
        interactionB.SwitchUI(m_initInteractionBUi);
        interactionC.SwitchUI(m_initInteractionCUi);
        interactionA.Reset();
        interactionB.Reset();
        interactionC.Reset();
        
        interactionNormal.Reset();
        interactionCheat.Reset();
        interactionEast.Reset();
        interactionWest.Reset();
        interactionAPress.FlushState();
        interactionAPress.Reset();
        interactionAPress.Deactivate();
        interactionBPress.FlushState();
        interactionBPress.Reset();
        interactionBPress.Deactivate();
        interactionCPress.FlushState();
        interactionCPress.Reset();
        interactionCPress.Deactivate();

        startInteraction.FlushState();
        startInteraction.Reset();
        startInteraction.Deactivate();

        // Normal and Cheat are left out here; Setup scores their perfect and missed results
        // itself.
        interactionA.onDeactivation += OnInteractionDeactivation;
        interactionB.onDeactivation += OnInteractionDeactivation;
        interactionC.onDeactivation += OnInteractionDeactivation;
        interactionEast.onDeactivation += OnInteractionDeactivation;
        interactionWest.onDeactivation += OnInteractionDeactivation;

        // Builds a fresh display skin from the settings' start skin plus the player character
        // skin, adding the betting opponent skin only on the right skeleton; SetSlotsToSetupPose
        // applies the new attachments.
        m_leftSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", leftSkeletonAnim.Skeleton);
        m_rightSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", rightSkeletonAnim.Skeleton);
        leftSkeletonAnim.Skeleton.SetSkin(new Skin("displaySkin"));
        rightSkeletonAnim.Skeleton.SetSkin(new Skin("displaySkin"));
        leftSkeletonAnim.Skeleton.Skin.AddAttachments(leftSkeletonAnim.Skeleton.Data.FindSkin(m_settings.startSkin));
        leftSkeletonAnim.Skeleton.Skin.AddAttachments(m_leftSkin);
        rightSkeletonAnim.Skeleton.Skin.AddAttachments(rightSkeletonAnim.Skeleton.Data.FindSkin(m_settings.startSkin));
        rightSkeletonAnim.Skeleton.Skin.AddAttachments(rightSkeletonAnim.Skeleton.Data.FindSkin(m_bettingOpponentSkin));
        rightSkeletonAnim.Skeleton.Skin.AddAttachments(m_rightSkin);
        leftSkeletonAnim.Skeleton.SetSlotsToSetupPose();
        rightSkeletonAnim.Skeleton.SetSlotsToSetupPose();
        // Both skeletons are frozen on their start animation until Run sets timeScale back to 1.
        rightSkeletonAnim.timeScale = 0;
        leftSkeletonAnim.timeScale = 0;
        leftAnimState.SetAnimation(0, m_settings.leftStart, false);
        rightAnimState.SetAnimation(0, m_settings.rightStart, false);
    }

    /// <summary>
    /// Undoes the subscriptions made by Run (Spine events) and by _OnEnable (deactivation
    /// handlers).
    /// </summary>
    protected override void _OnDisable() {
        leftAnimState.Event -= HandleCardDisplayEvent;
        rightAnimState.Event -= HandleCardDisplayEvent;

        interactionA.onDeactivation -= OnInteractionDeactivation;
        interactionB.onDeactivation -= OnInteractionDeactivation;
        interactionC.onDeactivation -= OnInteractionDeactivation;
        interactionEast.onDeactivation -= OnInteractionDeactivation;
        interactionWest.onDeactivation -= OnInteractionDeactivation;
    }

    /// <summary>
    /// Inspector button entry: first round, with no cheat explanation, no forced win and no
    /// expected cheat.
    /// </summary>
    private void RunRound0() => Run(0, false, false, false);

    /// <summary>
    /// Resets all per-round state, restarts both start animations and hands control to Setup.
    /// targetCard is read from slot B before any deal changes the sprites.
    /// </summary>
    public void Run(int round, bool explainCheat, bool _forcePlayerWin, bool _expectCheat) {
        enabled = true;
        roundIndex = round;
        m_explainCheat = explainCheat;
        forcePlayerWin = _forcePlayerWin;
        expectCheat = _expectCheat;
        m_settings.hasMadeRhythmMistake.value = false;
        
        leftAnimState.Event += HandleCardDisplayEvent;
        rightAnimState.Event += HandleCardDisplayEvent;

        targetCard = cardB.sprite;

        interactionCount = 0;
        countedLeft = false;
        countedRight = false;
        stopLooping = false;
        m_shouldEndTechnique = false;
        m_settings.performedCheat.value = false;

        rightSkeletonAnim.timeScale = 1;
        leftSkeletonAnim.timeScale = 1;
        leftAnimState.SetAnimation(0, m_settings.leftStart, false);
        rightAnimState.SetAnimation(0, m_settings.rightStart, false);
        // Processes the newly set entries without advancing their time, before Setup pauses the
        // states.
        leftAnimState.Update(0);
        rightAnimState.Update(0);

        StartCoroutine(Setup());
    }

	/// <summary>
	/// Called when A, B, C, East or West closes. After the technique is disabled the result is
	/// ignored; otherwise a perfect hit lowers suspicion, a missed rhythm counts as a mistake, and
	/// a plain on-time press changes nothing.
	/// </summary>
	void OnInteractionDeactivation(Interaction interaction) {
		if (!isActiveAndEnabled) return;

		if (interaction.PerfectTimed) {
			suspicionSystem.PerfectRhythm(m_settings.suspicionReductionPerPerfect);
		} else if (interaction.hasMissedRhythm) {
			RhythmMistake();
		}
	}

	/// <summary>
	/// Shared mistake path: flags the settings variable, adds suspicionPerMistake, and writes
	/// failedTechniqueVar only when it is not already true.
	/// </summary>
	void RhythmMistake() {
		m_settings.hasMadeRhythmMistake.value = true;
		suspicionSystem.Mistake(m_settings.suspicionPerMistake);
		if (failedTechniqueVar != null && !failedTechniqueVar.value) failedTechniqueVar.value = true;
	}

	/// <summary>
	/// Opening sequence: start phase, start animations, flip phase, start press, the A/B rhythm
	/// pair, the show phase, the normal-or-cheat decision, then the two first drops that open the
	/// East and West windows.
	/// </summary>
	private IEnumerator Setup() {
        // The start animations stay paused until the start phase completes, then resume together.
        leftAnimState.TimeScale = 0;
        rightAnimState.TimeScale = 0;
		yield return m_settings.techPhaseController.CompletedPhase("start");

        leftAnimState.TimeScale = 1;
        rightAnimState.TimeScale = 1;
        // Waits for both start animations to finish, in either order.
        var waitForLeft = new WaitForSpineAnimationComplete(leftAnimState.GetCurrent(0));
        var rightWait = new WaitForSpineAnimationComplete(rightAnimState.GetCurrent(0));
        yield return waitForLeft;
        yield return rightWait;

		yield return m_settings.techPhaseController.CompletedPhase("flip");

		startInteraction.Activate(InteractionFlags.Pressed);
		while (!startInteraction.HasPressed) yield return null;

        interactionC.SwitchUI(m_initInteractionCUi);
        rightAnimState.SetAnimation(0, m_settings.rightInitialGrab, false);
        // The move to the grab centre is queued to begin one rhythm signal after the initial grab
        // starts.
        rightAnimState.AddAnimation(0, m_settings.rightMoveToGrabCentre, false, RhythmSignalDuration);

        // B's window opens half a signal after A's; e.g. with a 0.8 s signal, A opens now and B at
        // +0.4 s, whether or not A has resolved by then.
        float startB = Time.time + .5f * RhythmSignalDuration;
        bool startedB = false;
        interactionA.ActivateRhythm(InteractionType.Pressed, RhythmSignalDuration);
        // Polls A until it resolves. If the B mark passes first, B is opened while A is still
        // pending and this loop exits.
        while (!interactionA.hasPressed && !interactionA.hasMissedRhythm) {
            if (Time.time > startB) {
                interactionB.ActivateRhythm(InteractionType.Pressed, RhythmSignalDuration);
                startedB = true;
                break;
            }
            yield return null;
        }
        while (!interactionA.hasPressed && !interactionA.hasMissedRhythm) yield return null;

		// A miss on A ends the routine only when StopDueToMistakes allows it; B may already be
		// open at that point, so it is closed too.
		if (interactionA.hasMissedRhythm && StopDueToMistakes) {
            StopAllCoroutines();

			rightAnimState.ClearTrack(0);
			interactionB.Deactivate();
			enabled = false;
			yield break;
		} else {
            // Otherwise the left skeleton starts its grab, whether A was hit or missed.
            leftAnimState.SetAnimation(0, m_settings.leftInitialGrab, false);
            if (!startedB) {
                while (Time.time < startB) yield return null;
                interactionB.ActivateRhythm(InteractionType.Pressed, RhythmSignalDuration);
            }
            while (!interactionB.hasPressed && !interactionB.hasMissedRhythm) yield return null;
			if (interactionB.hasMissedRhythm && StopDueToMistakes) {
                StopAllCoroutines();
                
				rightAnimState.ClearTrack(0);
				enabled = false;
				yield break;
			}
		}

		// Only the right show animation's completion gates the next step.
		leftAnimState.SetAnimation(0, m_settings.leftShowCards, false);
		var entry = rightAnimState.SetAnimation(0, m_settings.rightShowCards, false);
        yield return new WaitForSpineAnimationComplete(entry);

		// In explain mode the cheat label and both button previews appear before the show phase
		// completes; the label is shown in every mode once it does.
		if (m_explainCheat) {
			cheatLabel.SetActive(true);
			interactionNormal.PreviewRhythmUI(InteractionType.Pressed);
			interactionCheat.PreviewRhythmUI(InteractionType.Pressed);
		}
		yield return m_settings.techPhaseController.CompletedPhase("show");

		cheatLabel.SetActive(true);

		// Normal and Cheat open together and the first one pressed in time decides the deal; Cheat
		// is tested first, so it wins a same-frame tie.
		interactionNormal.ActivateRhythm(InteractionType.Pressed, RhythmSignalDuration);
		interactionCheat.ActivateRhythm(InteractionType.Pressed, RhythmSignalDuration);

		while (true) {
            if (interactionCheat.hasPressed && !interactionCheat.hasTimedOut) {
                cheatLabel.SetActive(false);
                m_settings.performedCheat.value = true;
				// The cheat deal rotates the sprites and records performedCheat; the unused button
				// is closed.
				SetInitialCardsWithSwap();
                interactionNormal.Deactivate();

                // These two interactions are not subscribed to OnInteractionDeactivation, so
                // misses and perfect hits are scored here.
                if (interactionCheat.hasMissedRhythm) {
                    RhythmMistake();
                    if (StopDueToMistakes) {
                        StopAllCoroutines();
                        enabled = false;
                        yield break;
                    }
                }
				if (!interactionCheat.PerfectTimed) break;
				suspicionSystem.PerfectRhythm(m_settings.suspicionReductionPerPerfect);
				break;
			} else if (interactionNormal.hasPressed && !interactionNormal.hasTimedOut) {
                cheatLabel.SetActive(false);
                m_settings.performedCheat.value = false;
				SetInitialCards();
                interactionCheat.Deactivate();

                if (interactionNormal.hasMissedRhythm) {
                    RhythmMistake();
                    if (StopDueToMistakes) {
                        StopAllCoroutines();
                        enabled = false;
                        yield break;
                    }
                }
				if (!interactionNormal.PerfectTimed) break;
				suspicionSystem.PerfectRhythm(m_settings.suspicionReductionPerPerfect);
				break;
			} else if (interactionCheat.hasTimedOut || interactionNormal.hasTimedOut) {
				cheatLabel.SetActive(false);
				m_settings.performedCheat.value = false;
				SetInitialCards();

				RhythmMistake();
				if (!StopDueToMistakes) break;

				StopAllCoroutines();
                enabled = false;
                yield break;
            } else {
				yield return null;
			}
		}

		yield return m_settings.techPhaseController.CompletedPhase("decision");

		// The right first drop places a card on B; at its ShowBBack event the East window opens.
		entry = rightAnimState.SetAnimation(0, m_settings.rightFirstDrop, false);
		yield return new WaitForSpineEvent(rightAnimState, ShowBBack);

		// East's window spans the rest of rightFirstDrop, all of leftSecondDrop and rightDrop up
		// to its Mistake event, where RightLoop first reads it; e.g. 0.3 s + 1.0 s + 0.5 s gives
		// 1.8 s.
		float endTime = entry.AnimationEnd - entry.TrackTime;
		endTime += leftSkeletonAnim.skeleton.Data.FindAnimation(m_settings.leftSecondDrop).Duration;
		endTime += rightMistakeTime;

		interactionEast.ActivateRhythm(InteractionType.Pressed, endTime);

		rightSkeletonAnim.timeScale = 1;
		leftSkeletonAnim.timeScale = 1;

		yield return new WaitForSpineAnimationComplete(entry);
		entry = leftAnimState.SetAnimation(0, m_settings.leftSecondDrop, false);
		yield return new WaitForSpineEvent(leftAnimState, ShowCBack);

		// West ends at the left skeleton's first Mistake in Loop. The window covers the rest of
		// leftSecondDrop, then rightDrop up to its Mistake while leftGrab is held at HideB, then
		// the rest of leftGrab and leftDrop up to its Mistake.
		endTime = entry.AnimationEnd - entry.TrackTime + rightMistakeTime + leftPostPickupTime + leftMistakeTime;
		interactionWest.ActivateRhythm(InteractionType.Pressed, endTime);

		yield return new WaitForSpineAnimationComplete(entry);

		yield return StartCoroutine(Loop());
	}

	/// <summary>
	/// Runs both loops at once, then either disables the technique after a loop mistake or moves
	/// through the mix-up phase to the switch.
	/// </summary>
	private IEnumerator Loop() {
		rightLoop = StartCoroutine(RightLoop());
		leftLoop = StartCoroutine(LeftLoop());
		while (isLooping) yield return null;

		if (m_shouldEndTechnique) {
			enabled = false;
			yield break;
		}

		yield return m_settings.techPhaseController.CompletedPhase("mix-up");

		yield return StartCoroutine(SwitchAndBet());
	}

	/// <summary>
	/// One left cycle: grab the card in slot B, then drop it on C (or on A once the limit is
	/// reached) and restart. East is read at the right skeleton's Mistake event and West at the
	/// left skeleton's own.
	/// </summary>
	private IEnumerator LeftLoop() {
		var entry = leftAnimState.SetAnimation(0, m_settings.leftGrab, false);
        yield return new WaitForSpineEvent(leftAnimState, HideB);
        // Holds leftGrab at HideB until the right skeleton reaches its Mistake event, so both
        // loops read East at the same moment and leftPostPickupTime counts from there.
        leftAnimState.TimeScale = 0;
        yield return new WaitForSpineEvent(rightAnimState, Mistake);
        leftAnimState.TimeScale = 1;

        if (interactionEast.hasMissedRhythm && StopDueToMistakes) {
			interactionWest.Deactivate();
			entry = leftAnimState.SetAnimation(0, m_settings.leftStop, false);
			yield return new WaitForSpineAnimationComplete(entry);
			leftLoop = null;
			yield break;
		} else {
			// The card in B is now carried by the left skeleton. Its back is hidden here because
			// HandleCardDisplayEvent leaves the B and C backs alone while looping.
			leftCard = cardB.sprite;
			cardBackB.enabled = false;
			interactionCount += countedRight ? 0 : 1;
			countedRight = true;

			// If the limit is already reached, the carried card goes to slot A and this loop ends
			// without reading West.
			if (interactionCount >= currentRoundSettings.maxInteractionCount) {
				yield return new WaitForSpineAnimationComplete(entry);
				entry = leftAnimState.SetAnimation(0, m_settings.leftFinalDrop, false);
				yield return new WaitForSpineEvent(leftAnimState, ShowABack);
				cardA.sprite = leftCard;
				cardBackA.enabled = true;
				yield return new WaitForSpineAnimationComplete(entry);
				leftLoop = null;
				yield break;
			} else {   
				yield return new WaitForSpineAnimationComplete(entry);
				entry = leftAnimState.SetAnimation(0, m_settings.leftDrop, false);
				yield return new WaitForSpineEvent(leftAnimState, Mistake);
			}

			// A missed West starts leftMistake at the Mistake time, so it continues from the same
			// point; the carried card ends up in A and Loop is told to end the technique.
			if (interactionWest.hasMissedRhythm && StopDueToMistakes) {
                interactionEast.Deactivate();
                entry = leftAnimState.SetAnimation(0, m_settings.leftMistake, false);
                entry.TrackTime = leftMistakeTime;
                leftAnimState.Update(0);
				yield return new WaitForSpineAnimationComplete(entry);
				cardA.sprite = leftCard;
				m_shouldEndTechnique = true;
                leftLoop = null;
                yield break;
			} else {
				interactionCount += countedLeft ? 0 : 1;
				countedLeft = true;
				// Only the first loop to reach the limit here stops; the other sees stopLooping
				// and finishes through its final-drop branch.
				bool stopNow = !stopLooping && (interactionCount >= currentRoundSettings.maxInteractionCount);
				if (stopNow) stopLooping = true;

				yield return new WaitForSpineEvent(leftAnimState, ShowCBack);
				cardC.sprite = leftCard;
				cardBackC.enabled = true;
				if (stopNow) {
					yield return new WaitForSpineAnimationComplete(entry);
					entry = leftAnimState.SetAnimation(0, m_settings.leftStop, false);
					yield return new WaitForSpineAnimationComplete(entry);
					leftLoop = null;
					yield break;
				} else {
					// A new West window opens only while the count is below max - 1; e.g. with a
					// limit of 3 it reopens at count 1 but not at 2.
					if (interactionCount < currentRoundSettings.maxInteractionCount - 1) {
						var current = rightAnimState.GetCurrent(0);
						// Time to the right skeleton's next Mistake event. Outside rightDrop this
						// is the rest of its current animation plus rightDrop's lead-in; inside
						// it, the lead-in minus the time already played. The rest of leftGrab and
						// leftDrop's lead-in are then added.
						float endTime = (current.Animation.Name != m_settings.rightDrop)
								? rightMistakeTime + current.AnimationEnd - current.TrackTime
								: rightMistakeTime - current.TrackTime;

						endTime += leftPostPickupTime + leftMistakeTime;
						interactionWest.ActivateRhythm(InteractionType.Pressed, endTime);
						countedLeft = false;
					}
				}
			}

			// Restarts itself and stores the new coroutine in leftLoop, so isLooping follows the
			// innermost instance; this instance then just ends.
			yield return new WaitForSpineAnimationComplete(entry);
			leftLoop = StartCoroutine(LeftLoop());
            yield return leftLoop;
        }
    }

    /// <summary>
    /// Runs half a cycle ahead of LeftLoop: drop the carried card on B, then grab the card from C
    /// and restart. East is read at its own Mistake event and West at the left skeleton's.
    /// </summary>
    private IEnumerator RightLoop() {
        var entry = rightAnimState.SetAnimation(0, m_settings.rightDrop, false);
        yield return new WaitForSpineEvent(rightAnimState, Mistake);

		// On a missed East the right skeleton starts rightMistake at its Mistake time, the carried
		// card is put in A, and Loop ends the technique.
		if (interactionEast.hasMissedRhythm && StopDueToMistakes) {
			interactionWest.Deactivate();
			entry = rightAnimState.SetAnimation(0, m_settings.rightMistake, false);
			entry.TrackTime = rightMistakeTime;
			rightAnimState.Update(0);
			yield return new WaitForSpineAnimationComplete(entry);
			cardA.sprite = rightCard;
			m_shouldEndTechnique = true;
			rightLoop = null;
			yield break;
		} else {
			interactionCount += countedRight ? 0 : 1;
			countedRight = true;
			bool stopNow = !stopLooping && (interactionCount >= currentRoundSettings.maxInteractionCount);
			if (stopNow) stopLooping = true;

			yield return new WaitForSpineEvent(rightAnimState, ShowBBack);
			// The carried card becomes slot B's sprite; on the first cycle this is the rightCard
			// set by the chosen deal.
			cardB.sprite = rightCard;
			cardBackB.enabled = true;
			if (stopNow) {
				yield return new WaitForSpineAnimationComplete(entry);
				entry = rightAnimState.SetAnimation(0, m_settings.rightStop, false);
				yield return new WaitForSpineAnimationComplete(entry);
				rightLoop = null;
				yield break;
			} else {
				if (interactionCount < currentRoundSettings.maxInteractionCount - 1) {
					var current = leftAnimState.GetCurrent(0);
					// East timing: time to the left skeleton's next Mistake event, plus the rest
					// of rightGrab and rightDrop's lead-in.
					float endTime = (current.Animation.Name != m_settings.leftDrop)
							? leftMistakeTime + current.AnimationEnd - current.TrackTime
							: leftMistakeTime - current.TrackTime;

					endTime += rightPostPickupTime + rightMistakeTime;
					interactionEast.ActivateRhythm(InteractionType.Pressed, endTime);
					countedRight = false;
				}
			}
		}

		yield return new WaitForSpineAnimationComplete(entry);
		entry = rightAnimState.SetAnimation(0, m_settings.rightGrab, false);
        yield return new WaitForSpineEvent(rightAnimState, HideC);
		// Holds rightGrab at HideC until the left skeleton's Mistake event, matching the pause in
		// LeftLoop.
		rightAnimState.TimeScale = 0;
		yield return new WaitForSpineEvent(leftAnimState, Mistake);
		rightAnimState.TimeScale = 1;

		if (interactionWest.hasMissedRhythm && StopDueToMistakes) {
			interactionEast.Deactivate();
			entry = rightAnimState.SetAnimation(0, m_settings.rightStop, false);
			yield return new WaitForSpineAnimationComplete(entry);
			rightLoop = null;
			yield break;
		} else {
			// Picks up slot C's card for the next drop on B.
			rightCard = cardC.sprite;
			cardBackC.enabled = false;

			interactionCount += countedLeft ? 0 : 1;
			countedLeft = true;

			// At the limit the carried card goes to slot A through the final drop, and the loop
			// ends.
			if (interactionCount >= currentRoundSettings.maxInteractionCount) {
				yield return new WaitForSpineAnimationComplete(entry);
				entry = rightAnimState.SetAnimation(0, m_settings.rightFinalDrop, false);
				yield return new WaitForSpineEvent(rightAnimState, ShowABack);
				cardA.sprite = rightCard;
				cardBackA.enabled = true;
				yield return new WaitForSpineAnimationComplete(entry);
				rightLoop = null;
				yield break;
			}
		}

		yield return new WaitForSpineAnimationComplete(entry);
		rightLoop = StartCoroutine(RightLoop());
        yield return rightLoop;
    }

	/// <summary>
	/// Waits for any two of the three press controllers, plays the matching select and swap
	/// animations, then swaps those two sprites. Pairs are tested in the order A+B, B+C, C+A, so if
	/// all three are pressed together, A+B wins.
	/// </summary>
	private IEnumerator SwitchAndBet() {
		interactionAPress.Activate(InteractionFlags.Pressed);
		interactionBPress.Activate(InteractionFlags.Pressed);
		interactionCPress.Activate(InteractionFlags.Pressed);
		while (true) {
			if (interactionAPress.HasPressed && interactionBPress.HasPressed) {
				interactionCPress.Deactivate();
                    
                var e = leftAnimState.SetAnimation(0, m_settings.leftSelectA, false);
                var leftWait = new WaitForSpineAnimationComplete(e);
                e = rightAnimState.SetAnimation(0, m_settings.rightSelectB, false);
                var rightWait = new WaitForSpineAnimationComplete(e);
                yield return leftWait;
                yield return rightWait;

				// Both swap animations start together; only the left one's completion is awaited
				// before the sprites are exchanged.
				e = rightAnimState.SetAnimation(0, m_settings.rightSwapAB, false);
                e = leftAnimState.SetAnimation(0, m_settings.leftSwapAB, false);
				yield return new WaitForSpineAnimationComplete(e);

				var t = cardA.sprite;
				cardA.sprite = cardB.sprite;
				cardB.sprite = t;
				break;
			}

			if (interactionBPress.HasPressed && interactionCPress.HasPressed) {
				interactionAPress.Deactivate();
                
                var e = leftAnimState.SetAnimation(0, m_settings.leftSelectB, false);
                var leftWait = new WaitForSpineAnimationComplete(e);
                e = rightAnimState.SetAnimation(0, m_settings.rightSelectC, false);
                var rightWait = new WaitForSpineAnimationComplete(e);
                yield return leftWait;
                yield return rightWait;

				e = rightAnimState.SetAnimation(0, m_settings.rightSwapBC, false);
                e = leftAnimState.SetAnimation(0, m_settings.leftSwapBC, false);
                yield return new WaitForSpineAnimationComplete(e);

				var t = cardB.sprite;
				cardB.sprite = cardC.sprite;
				cardC.sprite = t;
				break;
			}

			if (interactionCPress.HasPressed && interactionAPress.HasPressed) {
				interactionBPress.Deactivate();
                
                var e = leftAnimState.SetAnimation(0, m_settings.leftSelectA, false);
                var leftWait = new WaitForSpineAnimationComplete(e);
                e = rightAnimState.SetAnimation(0, m_settings.rightSelectC, false);
                var rightWait = new WaitForSpineAnimationComplete(e);
                yield return leftWait;
                yield return rightWait;

				e = rightAnimState.SetAnimation(0, m_settings.rightSwapCA, false);
                e = leftAnimState.SetAnimation(0, m_settings.leftSwapCA, false);
                yield return new WaitForSpineAnimationComplete(e);

				var t = cardC.sprite;
				cardC.sprite = cardA.sprite;
				cardA.sprite = t;
				break;
			}

			yield return null;
		}

		yield return m_settings.techPhaseController.CompletedPhase("switch");

		// forcePlayerWin picks clubsSkin; otherwise queenSkin results when followedCard is the
		// sprite that started in B. A normal deal without expectCheat and a cheat deal with
		// expectCheat both give that.
		var skinName = (forcePlayerWin) ? m_settings.clubsSkin : ((followedCard == targetCard) ? m_settings.queenSkin : m_settings.spadesSkin);
		// The display skin is cleared and rebuilt from the player skins plus the chosen skin. The
		// right skeleton also gets the betting opponent skin again, and the start skin is not
		// added back.
		rightSkeletonAnim.Skeleton.Skin.Clear();
		leftSkeletonAnim.Skeleton.Skin.Clear();
        rightSkeletonAnim.Skeleton.Skin.AddAttachments(m_rightSkin);
        rightSkeletonAnim.Skeleton.Skin.AddAttachments(rightSkeletonAnim.Skeleton.Data.FindSkin(skinName));
        rightSkeletonAnim.Skeleton.Skin.AddAttachments(rightSkeletonAnim.Skeleton.Data.FindSkin(m_bettingOpponentSkin));
        leftSkeletonAnim.Skeleton.Skin.AddAttachments(m_leftSkin);
        leftSkeletonAnim.Skeleton.Skin.AddAttachments(leftSkeletonAnim.Skeleton.Data.FindSkin(skinName));

		// A forced win moves the bet to whichever slot holds clubsSprite. If no slot holds the
		// followed sprite, no bet branch runs and nothing is revealed.
		if (forcePlayerWin) {
			followedCard = m_settings.clubsSprite;
		}

		// The right skeleton bets on the slot whose sprite is followedCard; show and hide are
		// queued straight after the bet with no delay.
		if (cardA.sprite == followedCard) {
			rightAnimState.SetAnimation(0, m_settings.rightBetOnA, false);
			var show = rightAnimState.AddAnimation(0, m_settings.rightShowA, false, 0);
			var hide = rightAnimState.AddAnimation(0, m_settings.rightHideA, false, 0);
			yield return StartCoroutine(RevealCard(show, hide));
		} else if (cardB.sprite == followedCard) {
			rightAnimState.SetAnimation(0, m_settings.rightBetOnB, false);
			var show = rightAnimState.AddAnimation(0, m_settings.rightShowB, false, 0);
			var hide = rightAnimState.AddAnimation(0, m_settings.rightHideB, false, 0);
			yield return StartCoroutine(RevealCard(show, hide));
		} else if (cardC.sprite == followedCard) {
			rightAnimState.SetAnimation(0, m_settings.rightBetOnC, false);
			var show = rightAnimState.AddAnimation(0, m_settings.rightShowC, false, 0);
			var hide = rightAnimState.AddAnimation(0, m_settings.rightHideC, false, 0);
			yield return StartCoroutine(RevealCard(show, hide));
		}

		// Unity keeps running coroutines of a disabled MonoBehaviour, so the result phase is still
		// awaited after this.
		enabled = false;
		yield return m_settings.techPhaseController.CompletedPhase("result");
	}

	/// <summary>
	/// Waits for the reveal, lets the reveal phase complete, then waits for the hide animation
	/// queued behind it.
	/// </summary>
	private IEnumerator RevealCard(TrackEntry revealAnim, TrackEntry hideAnim) {
		yield return new WaitForSpineAnimationComplete(revealAnim);
		yield return m_settings.techPhaseController.CompletedPhase("reveal");
		yield return new WaitForSpineAnimationComplete(hideAnim);
	}

	/// <summary>
	/// Handles events from both skeletons. Face renderers follow every event, but while a loop runs
	/// the B and C backs are left to the loops, which set them together with the sprites they place
	/// or remove.
	/// </summary>
	private void HandleCardDisplayEvent(TrackEntry trackEntry, Event e) {
		var eventName = e.Data.Name;
		switch (eventName) {
			case HideA:
				cardA.enabled = false;
				cardBackA.enabled = false;
				break;
			case HideB:
				cardB.enabled = false;
				if (!isLooping) cardBackB.enabled = false;
				break;
			case HideC:
				cardC.enabled = false;
				if (!isLooping) cardBackC.enabled = false;
				break;
			case ShowABack:
				cardA.enabled = false;
				cardBackA.enabled = true;
				break;
			case ShowBBack:
				cardB.enabled = false;
				if (!isLooping) cardBackB.enabled = true;
				break;
			case ShowCBack:
				cardC.enabled = false;
				if (!isLooping) cardBackC.enabled = true;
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
    /// Normal deal: swaps A and C and leaves B; e.g. A=X, B=Q, C=Y becomes A=Y, B=Q, C=X, with
    /// rightCard Y and followedCard Q, or Y when expectCheat is set.
    /// </summary>
    private void SetInitialCards() {
        var temp = cardA.sprite;
        cardA.sprite = cardC.sprite;
        cardC.sprite = temp;
        rightCard = cardA.sprite;
        followedCard = expectCheat ? rightCard : cardB.sprite;
    }

    /// <summary>
    /// Cheat deal: rotates the slots one place toward A; e.g. A=X, B=Q, C=Y becomes A=Q, B=Y, C=X,
    /// with rightCard Q and followedCard Y, or Q when expectCheat is set.
    /// </summary>
    private void SetInitialCardsWithSwap() {
        var temp = cardA.sprite;
        cardA.sprite = cardB.sprite;
        cardB.sprite = cardC.sprite;
        cardC.sprite = temp;
        rightCard = cardA.sprite;
        followedCard = expectCheat ? rightCard : cardB.sprite;
    }
}
