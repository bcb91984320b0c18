using Spine.Unity;
using UnityEngine;

/// <summary>
/// The attribute adds a Create menu entry under Technique Settings so instances of these settings
/// can be made as assets; the class holds only serialized fields and no logic of its own.
/// </summary>
[CreateAssetMenu(menuName = "Technique Settings/Sticky Hand", fileName = "Sticky Hand Settings")]

public class StickyHandSettings : SettingsHolder
{
    public TechniquePhaseController techPhaseController;
    public StringVar m_objectiveText;
    public BoolVar rhythmMistake;

    [Header("Suspicion")]
    public bool m_passiveSuspicion;
    /// <summary>
    /// Range only limits the inspector slider to 0 through 1; values assigned from code are not
    /// clamped by it.
    /// </summary>
    [Range(0f, 1f)] public float m_clumsyStealSuspicion;

    /// <summary>
    /// The Spine attributes below find this field by the name string m_handSkeleton, so renaming it
    /// without updating their dataField strings breaks their inspector dropdowns.
    /// </summary>
    [Header("Skeletons")]
    public SkeletonDataAsset m_handSkeleton;

    [Header("Skins")]
    [SpineSkin(dataField: "m_handSkeleton")] public string m_stickyHandSkin;
    [SpineSkin(dataField: "m_handSkeleton")] public string[] m_handRearrangeSkins;

    [Header("Animations - Static Animation")]
    [SpineAnimation(dataField: "m_handSkeleton")] public string[] m_staticAnim;

    [Header("Animations - Rearrange")]
    [SpineAnimation(dataField: "m_handSkeleton")] public string[] m_rearrangeAnim;
    [SpineAnimation(dataField: "m_handSkeleton")] public string[] m_closeDeckAnim;
    [Header("Animations - Discard")]
    [SpineAnimation(dataField: "m_handSkeleton")] public string[] m_discardAllAnim;
    [SpineAnimation(dataField: "m_handSkeleton")] public string[] m_perfectStealAnim;
    [SpineAnimation(dataField: "m_handSkeleton")] public string[] m_mistakeStealAnim;

    /// <summary>
    /// The event name is picked from the events defined in that same hand skeleton.
    /// </summary>
    [Header("Animations - Events")]
    [SpineEvent(dataField: "m_handSkeleton")] public string m_rearrangeEvent;


    [Header("Rhythm - Settings")]
    public float m_sliderCompletionTime;
    public float m_minimumRange;
    public float m_maximumRange;
    public float m_minCorrectRange;
    public float m_maxCorrectRange;

    [Header("Feedback")]
    public GameEvent m_qteFeedbackWellTimedEvent;
    public GameEvent m_qteFeedbackMissedEvent;

    [Header("Other Settings/References")]
    public BoolVar isShowingHintUI;
    public BoolVar m_insideTimingWindow;
    [Space] public CardsRef m_debugStolenCards;
    public CardsVar m_debugHandCards;
    public int m_debugStartGameCardAmout;

    [Header("LIMBO Variation Setting")]
    public CardVar m_limboCard;
}
