using UnityEngine;
using DG.Tweening;
using Spine.Unity;
using Random = UnityEngine.Random;
using System;

/// <summary>
/// Adds a Technique Settings &gt; Spring Injog entry to the Create menu, so the assets are made in
/// the editor with this default file name.
/// </summary>
[CreateAssetMenu(fileName = "Spring Injog Settings", menuName = "Technique Settings/Spring Injog")]
public class SpringInjogSettings : SettingsHolder
{
    public TechniquePhaseController techPhaseController;

    [Header("PART I")]
    [Header("Skeletons")] public SkeletonDataAsset m_leftHand = null;
    public SkeletonDataAsset m_rightHand = null;
    /// <summary>
    /// dataField is a string holding a field name, so renaming m_rightHand or m_leftHand silently
    /// unbinds every dropdown that refers to it.
    /// </summary>
    [Header("Skins"), SpineSkin(dataField = "m_rightHand")] public string m_rightEmptySkin = null;
    /// <summary>
    /// These are arrays, so the inspector lets several skin names be picked from the right-hand
    /// skeleton.
    /// </summary>
    [SpineSkin(dataField = "m_rightHand")] public string[] m_rightCardSkins = null;
    [SpineSkin(dataField = "m_rightHand")] public string[] m_rightInjogCardSkins = null;
    [SpineSkin(dataField = "m_leftHand"), Space] public string m_leftHandSkin = null;
    [SpineSkin(dataField = "m_rightHand")] public string m_rightHandSkin = null;
    [Header("Animations"), SpineAnimation(dataField = "m_rightHand")] public string m_rightEntryAnimation = null;
    [SpineAnimation(dataField = "m_rightHand")] public string m_rightSpringAnimation = null;
    [SpineAnimation(dataField = "m_rightHand"), Space] public string m_rightForwardAnimation = null;
    [SpineAnimation(dataField = "m_rightHand")] public string m_rightBackwardAnimation = null;
    [SpineAnimation(dataField = "m_leftHand"), Space] public string m_leftEntryAnimation = null;
    [SpineAnimation(dataField = "m_leftHand"), Space] public string m_leftStartSpringAnimation = null;
    [SpineAnimation(dataField = "m_leftHand")] public string m_leftEndSpringAnimation = null;
    [SpineAnimation(dataField = "m_leftHand")] public string m_leftSpringAnimation = null;
    [Header("Other Settings/References")]
    [Tooltip("Will be updated with injogged cards.")] public CardVar m_contextCard = null;
    [Tooltip("Will be updated with currently viewed card.")] public CardVar m_contextCardAlt = null;
    public GameEvent m_exitTechnique = null;
    public GameEvent m_resetTechnique = null;
    public float m_inputMaxShuffleTriggerPoint = 0f;
    public float m_minSwipeSpeed = 0f;
    public float m_maxSwipeSpeed = 0f;
    public float m_resetShuffleDelay = 0f;
    public CardsVar m_testDeck = null;
    public TableDataVar m_tableData = null;
    [Space] public float m_aceShowTime = 0f;
    /// <summary>
    /// Range only clamps the inspector slider to 0 to 1; values set from code are not clamped.
    /// </summary>
    [Range(0f, 1f)] public float m_aceStickyIgnoreThreshold = 0f;
    [Range(0f, 1f)] public float m_aceStickyControllerIgnoreThreshold = 0f;
    [Space][Range(0f, 1f)] public float m_dpadSpeedModifier = 0f;
    public float m_minSelectionSwipeSpeed = 0f;
    public float m_maxSelectionSwipeSpeed = 0f;
    public AnimationCurve m_swipeCurveSpeed = null;
    public AnimationCurve m_swipeCurveSpeedController = null;
    public AnimationCurve m_swipeSelectionCurveSpeed = null;
    public BoolVar m_carriageScene = null;

    [Header("PART II")]
    [Header("Skeletons")] public SkeletonDataAsset m_skeletonA = null;
    public SkeletonDataAsset m_skeletonB = null;
    [Header("Skins"), SpineSkin(dataField = "m_skeletonA")] public string m_tableLeftHandSkin = null;
    [SpineSkin(dataField = "m_skeletonA")] public string m_tableRightHandSkin = null;
    [Space, SpineSkin(dataField = "m_skeletonA")] public string[] m_leftCardTopSkin = null;
    [SpineSkin(dataField = "m_skeletonA")] public string[] m_leftCardInjogSkin = null;
    [Space, SpineSkin(dataField = "m_skeletonB")] public string[] m_rightStackCardSkin = null;
    [Header("Animations"), SpineAnimation(dataField = "m_skeletonA")] public string m_shuffleDropStartAnim = null;
    [SpineAnimation(dataField = "m_skeletonA")] public string m_shuffleDropAnim = null;
    [SpineAnimation(dataField = "m_skeletonA")] public string m_shuffleDropLastAnim = null;
    [Space, SpineAnimation(dataField = "m_skeletonB")] public string m_shuffleBottomDeckAnim = null;
    [SpineAnimation(dataField = "m_skeletonB")] public string m_shuffleSquareDeckAnim = null;
    /// <summary>
    /// SpineEvent offers only event names defined in m_skeletonA's data.
    /// </summary>
    [Header("Events"), SpineEvent(dataField = "m_skeletonA")] public string m_transferDownEvent = null;
}
