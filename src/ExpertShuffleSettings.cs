/*
 * Holds editor-configured data for the expert shuffle technique. This data includes references to
 * shared variables and a reset event, the left-hand and right-hand Spine skeleton assets, and
 * skin, animation and event names taken from those skeletons. It also holds table, deck and count
 * settings. The class declares only fields and no methods. The CreateAssetMenu attribute adds an
 * entry to the editor's asset creation menu for making instances of it.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Technique Settings/Expert Shuffle", fileName = "Expert Shuffle Settings")]
public class ExpertShuffleSettings : SettingsHolder
{        
    public TechniquePhaseController techPhaseController;

    public StringVar m_tutorialPrompt;
    public IntVar injogCountVar;
    public BoolVar isShowingHintUI;

    public GameEvent m_resetTechnique;

    [Header("Skeletons")]
    public Spine.Unity.SkeletonDataAsset m_leftHandSkeleton;
    public Spine.Unity.SkeletonDataAsset m_rightHandSkeleton;

    /// <summary>
    /// Each SpineSkin attribute's dataField names the skeleton field whose skins the inspector
    /// offers. Left-hand skin names therefore come from m_leftHandSkeleton and right-hand names
    /// from m_rightHandSkeleton.
    /// </summary>
    [Header("Skins")]
    [Spine.Unity.SpineSkin(dataField = "m_leftHandSkeleton")]
    public string m_leftEmptySkin;
    [Spine.Unity.SpineSkin(dataField = "m_rightHandSkeleton")]
    public string m_rightEmptySkin;

    [Space]
    [Spine.Unity.SpineSkin(dataField = "m_leftHandSkeleton")]
    public string[] m_cardsLeftSkin;
    [Spine.Unity.SpineSkin(dataField = "m_leftHandSkeleton")]
    public string[] m_cardsLeftInjogSkin;
    [Spine.Unity.SpineSkin(dataField = "m_leftHandSkeleton")]
    public string[] m_cardsLeftOutjogSkin;
    [Spine.Unity.SpineSkin(dataField = "m_leftHandSkeleton")]
    public string[] m_cardsLeftInjogOutjogSkin;
    [Spine.Unity.SpineSkin(dataField = "m_leftHandSkeleton")]
    public string[] m_cardsLeftOutjogInjogSkin;
    [Spine.Unity.SpineSkin(dataField = "m_rightHandSkeleton")]
    public string[] m_cardsRightSkin;
    [Spine.Unity.SpineSkin(dataField = "m_rightHandSkeleton")]
    public string[] m_cardsRightGapSkin;

    /// <summary>
    /// As with the skins, each animation name is picked from the skeleton named by dataField. The
    /// right-hand shuffle holds several names, while the left-hand shuffle is a single one.
    /// </summary>
    [Header("Animations")]
    [Spine.Unity.SpineAnimation(dataField = "m_leftHandSkeleton")]
    public string m_leftShuffleAnim;
    [Spine.Unity.SpineAnimation(dataField = "m_leftHandSkeleton")]
    public string m_leftDropAnim;
    [Spine.Unity.SpineAnimation(dataField = "m_leftHandSkeleton")]
    public string m_leftFinalCutAnim;

    [Spine.Unity.SpineAnimation(dataField = "m_rightHandSkeleton")]
    public string[] m_rightShuffleAnim;
    [Spine.Unity.SpineAnimation(dataField = "m_rightHandSkeleton")]
    public string m_rightInjogAnim;
    [Spine.Unity.SpineAnimation(dataField = "m_rightHandSkeleton")]
    public string m_rightOutjogAnim;
    [Spine.Unity.SpineAnimation(dataField = "m_rightHandSkeleton")]
    public string m_rightDropAnim;
    [Spine.Unity.SpineAnimation(dataField = "m_rightHandSkeleton")]
    public string m_rightFinalCutAnim;

    /// <summary>
    /// The transfer-up event belongs to the left-hand skeleton and the transfer-down event to the
    /// right-hand one.
    /// </summary>
    [Header("Animations - Events")]
    [Spine.Unity.SpineEvent(dataField = "m_leftHandSkeleton")]
    public string m_transferUpEvent;
    [Spine.Unity.SpineEvent(dataField = "m_rightHandSkeleton")]
    public string m_transferDownEvent;

    [Header("Settings")]
    public TableDataVar m_activeTable;
    public CardsVar m_testDeck;

    /// <summary>
    /// The Range attribute limits the inspector value to 0 through 1.
    /// </summary>
    [Range(0f,1f)]
    public float extraOutjogSuspicionPenalty;

    public IntVar m_resetCardCount;

    [IntRange.Options(0, 52, true)]
    public IntRange m_initialShuffleSize;
}
