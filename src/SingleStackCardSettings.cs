/*
 * Stores inspector-set data for a single-stack card technique: a Spine skeleton asset for each
 * hand, skin, animation and event names picked from those skeletons, and a few technique values.
 * It has no methods, so it only holds values.
 */
using Spine.Unity;
using UnityEngine;

/// <summary>
/// This attribute adds an entry to the asset creation menu, so designers can make several settings
/// assets with different values.
/// </summary>
[CreateAssetMenu(fileName = "Single Stack Card Settings", menuName = "Technique Settings/Single Stack Card")]
public class SingleStackCardSettings : SettingsHolder
{
    public TechniquePhaseController techPhaseController;
    public IntVar injogCountVar;

    [Header("Skeletons")]
    // Left Hand
    public SkeletonDataAsset m_leftHandSkeleton;
    // Right Hand
    public SkeletonDataAsset m_rightHandSkeleton;
    
    /// <summary>
    /// Each dataField string must match a skeleton field's name exactly, or the skin, animation and
    /// event pickers in the inspector lose their source skeleton.
    /// </summary>
    [Header("Skins")]
    // Left Hand
    [SpineSkin(dataField: "m_leftHandSkeleton")] public string   m_leftEmptySkin;

    // Right Hand
    [SpineSkin(dataField: "m_rightHandSkeleton")] public string  m_rightEmptySkin;

    [Space]
    [SpineSkin(dataField: "m_leftHandSkeleton")]
    public string[] m_cardsLeftSkin;
    [SpineSkin(dataField: "m_leftHandSkeleton")]
    public string m_cardsLeftSkin52;
    [SpineSkin(dataField: "m_leftHandSkeleton")]
    public string[] m_cardsLeftInjogSkin;
    [SpineSkin(dataField: "m_rightHandSkeleton")]
    public string[] m_cardsRightSkin;
    [SpineSkin(dataField: "m_rightHandSkeleton")]
    public string m_cardsRightSkin52;
    [SpineSkin(dataField: "m_rightHandSkeleton")]
    public string[] m_cardsRightGapSkin;

    [Header("Animations")]
    // Left Hand
    [SpineAnimation(dataField: "m_leftHandSkeleton")]
    public string m_leftShuffleAnim;
    [SpineAnimation(dataField: "m_leftHandSkeleton")]
    public string m_leftDropAnim;

    // Right Hand
    [SpineAnimation(dataField: "m_rightHandSkeleton")] public string[] m_rightShuffleAnim;
    [SpineAnimation(dataField: "m_rightHandSkeleton")] public string m_rightInjogAnim;
    [SpineAnimation(dataField: "m_rightHandSkeleton")] public string m_rightDropAnim;

    [Header("Animations - Events")]
    // Both
    [SpineEvent(dataField: "m_leftHandSkeleton")] public string m_transferUpEvent;
    [SpineEvent(dataField: "m_rightHandSkeleton")] public string m_transferDownEvent;
    
    [Header("Settings")]
    public int m_allowMistakesNumber;
    public CardsVar m_testDeck;
}
