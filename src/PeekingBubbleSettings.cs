/*
 * Stores, as a Unity asset created from the Technique Settings menu, what the Peeking Bubble
 * technique is configured with. That covers shared variable assets for context and input, and a
 * debug deck and talkers. It also holds a Spine hand skeleton with skin, animation and event names
 * chosen from it, the feedback game events, and numeric thresholds, timings and ranges.
 */
using DG.Tweening;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using UnityEngine;

/// <summary>
/// Basic ScriptableObject containing the necessary settings for the Peeking Bubble Technique.
/// </summary>
[CreateAssetMenu(menuName = "Technique Settings/Peeking Bubble", fileName = "Peeking Bubble Settings")]
public class PeekingBubbleSettings : ScriptableObject
{
    public TechniquePhaseController techPhaseController;

    public CardVar m_contextCard;
    public BoolVar m_techniqueWantsInput;

    [Space] public CardsVar m_testDeck;
    public TalkerVar m_debugOpponentTalker;
    public Talker m_debugTalker;

    [Header("Skeletons")]
    public SkeletonDataAsset m_handsSkeleton;

    /// <summary>
    /// These Spine attributes make the inspector offer names from m_handsSkeleton. The strings are
    /// stored as plain text, so they must be reselected if that skeleton data changes.
    /// </summary>
    [Header("Skin"), SpineSkin(dataField = nameof(m_handsSkeleton))]
    public string m_handSkin;

    [Header("Animations"), SpineAnimation(dataField = nameof(m_handsSkeleton))]
    public string m_peekingBubbleAnim;

    [SpineAnimation(dataField = nameof(m_handsSkeleton))]
    public string m_peekingBottomAnim;

    [SpineAnimation(dataField = nameof(m_handsSkeleton))]
    public string m_palmTopAnim;

    [SpineAnimation(dataField = nameof(m_handsSkeleton))]
    public string m_palmTopClumsyAnim;

    [SpineAnimation(dataField = nameof(m_handsSkeleton))]
    public string m_palmBottomAnim;

    [SpineAnimation(dataField = nameof(m_handsSkeleton))]
    public string m_palmBottomClumsyAnim;

    [SpineAnimation(dataField = nameof(m_handsSkeleton))]
    public string m_peekTopStop;

    [SpineAnimation(dataField = nameof(m_handsSkeleton))]
    public string m_peekBottomStop;

    [Header("Events"), SpineEvent(dataField = nameof(m_handsSkeleton))]
    public string m_stealEvent;

    [Header("Feedback")]
    public GameEvent m_qteFeedbackWellTimedEvent;

    public GameEvent m_qteFeedbackMissedEvent;

    [Header("Settings / References")]
    public BoolVar m_palmedCard;

    /// <summary>
    /// Range only bounds the inspector slider to 2–10; values assigned from code are not clamped.
    /// </summary>
    [Range(2, 10)]
    public int m_dragDistance;


    public float m_controllerTriggerThreshold;
    public float m_touchTriggerThreshold;

    [Header("Rhythm - Settings")]
    public float m_sliderCompletionTime;
    public float m_minimumRange;
    public float m_maximumRange;

    public float m_minCorrectRange;
    public float m_maxCorrectRange;

    /// <summary>
    /// Limited to 0–5 in the inspector, just as m_suspicionPerMistake is limited to 0–1.
    /// </summary>
    [Space, Range(0f, 5f)]
    public float m_stealLoadTimer;

    public float m_stealTextDelay;

    [Header("UI Representation Settings")]
    public SOSpriteDeck m_miniCards;

    [Header("Suspicion"), Range(0, 1f)]
    public float m_suspicionPerMistake;
}
