/*
 * Drives the card-peeking part of the wine pour. While the lean is past a threshold, a window
 * slides into view and a paused Spine peak animation is scrubbed by lean, revealing a five-card
 * hand. The card images are re-applied after each skeleton update. Run starts the pour, hooks
 * UpdateCards and puts the peak animation on track 0 at time scale 0, so only Update sets its
 * time. In epilogue mode, enabling registers a wait on a sync event and disabling resolves it, and
 * the end of the steal animation disables the component.
 */
using DG.Tweening;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Script <c>WineSpyAct</c> implementing wine pouring minigame for the Wine Spy technique.
/// </summary>
public class WineSpyAct : MonoBehaviour {

    // Constant Parameters
    private const int CardsInHand = 5;
    /// <summary>
    /// Key passed to both WaitFor and Resolve on finishedTechnique, so the two calls refer to the
    /// same wait.
    /// </summary>
    private const string WINE_SPY_EPILOGUE = "WINE_SPY_EPILOGUE";

    // Variable Parameters & References
    [FormerlySerializedAs("m_wineSpySettings")] [SerializeField] private WineSpySettings m_settings;
    [InspectorButton(methodName:nameof(RunWithRandomHand), visibility: typeof(WineSpyAct))]
    [SerializeField] private WinePourAct winePour;
    [SerializeField] private SkeletonAnimation skeletonAnim;

    private bool isShowingWindow;
    private Tween windowTween;
    [SerializeField] private Transform windowTransform;
    [SerializeField] private Transform windowShownTransform;
    [SerializeField] private Transform windowHiddenTransform;
    /// <summary>
    /// Extra lean added on top of the input. It grows while the window is shown, is capped at 0.7
    /// and resets to 0 on each show or hide.
    /// </summary>
    private float peakTime;
    private float peakAnimDuration;
    private TrackEntry peakAnimTrack;

    // Persistent Variables
    private Cards hand;
    private bool m_finishedPouring;

    // Inspector Variables
    [SerializeField] private bool keepInsert;

    [SerializeField] private bool m_epilogueMode;

    private float m_maxLean;

    private void RunWithRandomHand() {
        Cards deck = new Cards(); deck.FreshDeck(true);
        Cards c = new Cards(); deck.DealTo(c, CardsInHand);
        Run(c, true);
    }

    public void Run(Cards _hand, bool spyCards) {
        // Update runs only when spying; without spyCards only the pour itself is started.
        enabled = spyCards;
        if (!spyCards) {
            winePour.Run();
            return;
        }

        m_finishedPouring = false;
        m_maxLean = 0f;

        // A wrong hand size is only logged, and UpdateCards still reads five entries.
        if (_hand.Count != CardsInHand) {
            Debug.LogError($"Incorrect number of cards in hand.");
        }
        hand = _hand;

        // Unsubscribing first keeps repeated Run calls from attaching the handler twice.
        skeletonAnim.UpdateComplete -= UpdateCards;
        skeletonAnim.UpdateComplete += UpdateCards;

        winePour.Run();

        isShowingWindow = false;
        windowTransform.position = windowHiddenTransform.position;

        peakAnimDuration = skeletonAnim.Skeleton.Data.FindAnimation(m_settings.peakAnim).Duration;
        peakAnimTrack = skeletonAnim.AnimationState.SetAnimation(0, m_settings.peakAnim, false);
        // Time scale 0 freezes the track so its time changes only through UpdateAnim or
        // UpdateAnimDirect.
        peakAnimTrack.TimeScale = 0f;
        skeletonAnim.AnimationState.SetAnimation(1, m_epilogueMode ? m_settings.stealIdleAnim : m_settings.idleAnim, true);
    }

    private void UpdateCards(ISkeletonAnimation skeletonAnimation) {
        Skeleton skeleton = skeletonAnimation.Skeleton;
        for (int i = 0; i < CardsInHand; i++) {
            // The attachments named card01 to card05 in slots of the same names get the atlas
            // regions of hand[0] to hand[4].
            skeleton.Skin.GetAttachment($"card0{i+1}", $"card0{i+1}", skeleton).SetRegion(CardAtlasRegions.instance[hand[i]]);
        }
    }

    private void Update() {
        if (m_finishedPouring) return;

        // Hiding is skipped while keepInsert is set, so once shown the window stays.
        if (!isShowingWindow && m_settings.leanAmount > m_settings.leanThreshold) {
            ShowWindow();
        } else if (isShowingWindow && m_settings.leanAmount <= m_settings.leanThreshold && keepInsert != true) {
            HideWindow();
        }

        if (!isShowingWindow) return;

        // Once the pour component has disabled itself in epilogue mode, the steal animation plays
        // once and m_finishedPouring stops later updates.
        if (m_epilogueMode == true && winePour.enabled == false) {
            var track = skeletonAnim.AnimationState.SetAnimation(1, m_settings.stealAnim, false);
            track.Complete += OnEpilogueStealComplete;
            m_finishedPouring = true;
        }

        if (m_settings.leanAmountSetting == WinePourLeanAmountSetting.DescribesAnimation) {
            UpdateAnim(m_settings.leanAmount, m_epilogueMode);
        } else {
            UpdateAnimDirect(m_settings.leanAmount + 0.2f, m_epilogueMode);
        }
    }

    private void UpdateAnim(float lean, bool preventBacksliding) {
        peakTime = Mathf.Clamp(peakTime + Time.deltaTime * m_settings.extraPeakRate, 0f, 0.7f);
        // Example: threshold 0.5, lean 0.6 and peakTime 0.15 give InverseLerp(0.5, 1, 0.75) = 0.5,
        // which is half the animation's duration.
        float time = Mathf.InverseLerp(m_settings.leanThreshold, 1f, lean + peakTime) * peakAnimDuration;
        // In epilogue mode the time never decreases, so the peek cannot close again.
        if (preventBacksliding) {
            time = Mathf.Max(time, peakAnimTrack.TrackTime);
        }
        peakAnimTrack.TrackTime = time;
    }

    private void UpdateAnimDirect(float lean, bool preventBacksliding) {
        peakTime = Mathf.Clamp(peakTime + Time.deltaTime * 0.06f, 0f, 0.7f);
        // Example: the caller passes lean + 0.2, so an input of 0.6 arrives as 0.8, and 0.8 times
        // 0.8 is 0.64. With peakTime 0.06 and a threshold of 0.5, progress is (0.7 - 0.5) / 0.5 =
        // 0.4.
        float progress = Mathf.Clamp((lean * 0.8f + peakTime - m_settings.leanThreshold) / (1f - m_settings.leanThreshold), 0f, 1f);
        float time = progress * peakAnimDuration;
        if (preventBacksliding) {
            time = Mathf.Max(time, peakAnimTrack.TrackTime);
        }
        peakAnimTrack.TrackTime = time;
    }

    private void OnEpilogueStealComplete(TrackEntry trackentry) {
        trackentry.Complete -= OnEpilogueStealComplete;
        enabled = false;
    }

    private void ShowWindow() {
        isShowingWindow = true;
        peakTime = 0f;

        // A tween still in motion is reversed in place instead of being replaced, so the window
        // turns back from where it is.
        if (windowTween != null) {
            windowTween.Flip();
            return;
        }
        windowTween = windowTransform.DOMove(windowShownTransform.position, m_settings.windowTransitionDuration);
        windowTween.onStepComplete += OnWindowArrival;
    }

    private void HideWindow() {
        isShowingWindow = false;
        peakTime = 0f;

        if (windowTween != null) {
            windowTween.Flip();
            return;
        }
        windowTween = windowTransform.DOMove(windowHiddenTransform.position, m_settings.windowTransitionDuration);
        windowTween.onStepComplete += OnWindowArrival;
    }

    /// <summary>
    /// Runs when the move ends in either direction; killing and clearing the tween lets the next
    /// show or hide start a fresh one.
    /// </summary>
    private void OnWindowArrival() {
        windowTween.Kill();
        windowTween = null;
    }

    public void RunPreview() {
        enabled = false;

        Cards deck = new Cards(); deck.FreshDeck(true);
        hand = new Cards(); deck.DealTo(hand, CardsInHand);

        skeletonAnim.UpdateComplete -= UpdateCards;
        skeletonAnim.UpdateComplete += UpdateCards;

        isShowingWindow = true;
        windowTransform.position = windowShownTransform.position;

        peakAnimTrack = skeletonAnim.AnimationState.SetAnimation(0, m_settings.peakAnim, false);
        peakAnimTrack.TimeScale = 0f;
        // Jumping to AnimationEnd shows the fully peaked pose, and Update(0f) applies it at once.
        peakAnimTrack.TrackTime = peakAnimTrack.AnimationEnd;
        skeletonAnim.AnimationState.SetAnimation(1, m_settings.idleAnim, true);
        skeletonAnim.Update(0f);
    }

    /// <summary>
    /// In epilogue mode a wait under WINE_SPY_EPILOGUE is registered on enable and resolved in
    /// OnDisable, which also runs when the steal animation completes.
    /// </summary>
    private void OnEnable() {
        if (m_epilogueMode) {
            m_settings.finishedTechnique.WaitFor(WINE_SPY_EPILOGUE, false);
        }
    }

    private void OnDisable() {
        if (m_epilogueMode) {
            m_settings.finishedTechnique.Resolve(WINE_SPY_EPILOGUE);
        }
    }
}
