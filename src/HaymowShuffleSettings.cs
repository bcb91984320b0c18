/*
 * Defines a Unity asset, created from the Technique Settings/Haymow Shuffle menu entry, that
 * gathers what the haymow shuffle technique needs. That includes its phase controller, injog
 * counter, talkers and events, plus two hand skeletons with their skins, animations and events. It
 * holds no logic, and its string fields only store names picked in the inspector.
 */
using UnityEngine;
using Spine.Unity;

[CreateAssetMenu(menuName = "Technique Settings/Haymow Shuffle", fileName = "Haymow Shuffle Settings")]
public class HaymowShuffleSettings : SettingsHolder
{
    public TechniquePhaseController techPhaseController;
    public IntVar injogCountVar;
    public Talker comteTalker;
    public Talker opponentTalker;
    
    [Space]
    public GameEvent exitTechnique;
    public GameEvent resetTechnique;

    [Header("Skeletons")]
    public SkeletonDataAsset m_leftHandSkeleton;
    public SkeletonDataAsset m_rightHandSkeleton;
    
    [Header("Skins")]
    [SpineSkin(dataField: nameof(m_leftHandSkeleton))] public string m_leftEmptySkin;
    [SpineSkin(dataField: nameof(m_rightHandSkeleton))] public string m_rightEmptySkin;
    [Space]
    [SpineSkin(dataField: nameof(m_leftHandSkeleton))] public string[] m_cardsLeftSkin;
    [SpineSkin(dataField: nameof(m_leftHandSkeleton))] public string[] m_cardsLeftInjogSkin;
    [SpineSkin(dataField: nameof(m_rightHandSkeleton))] public string[] m_cardsRightSkin;
    [SpineSkin(dataField: nameof(m_rightHandSkeleton))] public string[] m_cardsRightGapSkin;

    [Header("Animations")]
    [SpineAnimation(dataField: nameof(m_leftHandSkeleton))] public string m_leftShuffleAnim;
    [SpineAnimation(dataField: nameof(m_leftHandSkeleton))] public string m_leftShuffleHaymowAnim;
    [SpineAnimation(dataField: nameof(m_leftHandSkeleton))] public string m_leftDropAnim;
    [SpineAnimation(dataField: nameof(m_rightHandSkeleton))] public string[] m_rightShuffleAnim;
    [SpineAnimation(dataField: nameof(m_rightHandSkeleton))] public string m_rightInjogAnim;
    [SpineAnimation(dataField: nameof(m_rightHandSkeleton))] public string m_rightDropAnim;
    
    [Header("Animations - Events")]
    [SpineEvent(dataField: nameof(m_leftHandSkeleton))] public string m_transferUpEvent;
    [SpineEvent(dataField: nameof(m_rightHandSkeleton))] public string m_transferDownEvent;

    [Header("Settings")]
    public CardsVar m_testDeck;
    public TableDataVar m_testTableData;
    
}
