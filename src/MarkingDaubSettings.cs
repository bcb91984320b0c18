/*
 * Holds editor-configured data for a hand-animation technique: a Spine skeleton asset, the names
 * of skins, animations and an event picked from that skeleton, and references to shared variable
 * and event assets. The Spine attributes tie every name field to m_handSkeleton so the inspector
 * can offer valid choices, while the class itself contains no logic.
 */
using UnityEngine;
using Spine.Unity;

/// <summary>
/// Adds an entry to the asset creation menu so instances can be created with the given default file
/// name.
/// </summary>
[CreateAssetMenu(menuName = "Technique Settings/Marking Daub", fileName = "Marking Daub Settings")]
public class MarkingDaubSettings : SettingsHolder
{
    public TechniquePhaseController techPhaseController;

    public StringVar m_objectiveText;

    [Header("Skeletons")]
    public SkeletonDataAsset m_handSkeleton;

    [Header("Skins")]
    [SpineSkin(dataField: "m_handSkeleton")]
    public string m_initSkin;
    [SpineSkin(dataField: "m_handSkeleton")]
    public string m_blackSkin;
    [SpineSkin(dataField: "m_handSkeleton")]
    public string m_redSkin;
    [Space]
    [SpineSkin(dataField: "m_handSkeleton")]
    public string[] m_handRearrangeSkins;

    [Header("Animations")]
    [SpineAnimation(dataField: "m_handSkeleton")]
    public string[] m_blackSelectAnim;
    [SpineAnimation(dataField: "m_handSkeleton")]
    public string[] m_redSelectAnim;
    [Space]
    [SpineAnimation(dataField: "m_handSkeleton")]
    public string[] m_staticAnim;
    [SpineAnimation(dataField: "m_handSkeleton")]
    public string[] m_rearrangeAnim;
    [Space]
    [SpineAnimation(dataField: "m_handSkeleton")]
    public string[] m_playTRAnim;
    [SpineAnimation(dataField: "m_handSkeleton")]
    public string[] m_playTLAnim;
    [SpineAnimation(dataField: "m_handSkeleton")]
    public string[] m_playBLAnim;
    [SpineAnimation(dataField: "m_handSkeleton")]
    public string[] m_playBRAnim;
    [Space]
    [SpineAnimation(dataField: "m_handSkeleton")]
    public string[] m_moveBr_BlAnim;
    [SpineAnimation(dataField: "m_handSkeleton")]
    public string[] m_moveBr_TrAnim;
    [SpineAnimation(dataField: "m_handSkeleton")]
    public string[] m_moveTl_BlAnim;
    [SpineAnimation(dataField: "m_handSkeleton")]
    public string[] m_moveTl_TrAnim;
    [Space]
    [SpineAnimation(dataField: "m_handSkeleton")]
    public string[] m_selectAnim;
    [Space]
    [SpineAnimation(dataField: "m_handSkeleton")]
    public string m_exitAnim;

    [Header("Animations - Events")]
    [SpineEvent(dataField: "m_handSkeleton")]
    public string m_rearrangeEvent;

    [Header("Settings/References")]
    public CardsVar m_debugDeck;
    public GameEvent m_exitEvent;
    public GameEvent m_resetTechnique;
    public BoolVar m_hasEnded;
    public BoolVar m_blockInput;
    public BoolVar m_dialogueDisplayed;
    [Space]
    public IntVar m_tutorialCheckpointIndex;
}
