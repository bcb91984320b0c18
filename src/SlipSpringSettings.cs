/*
 * Holds the designer-set configuration for one technique as a project asset made from the Create
 * menu, and has no behaviour of its own. It carries events, shared variable assets, the two Spine
 * skeleton data assets, skin and animation names, and tuning numbers for swipes, ace timing and
 * controller input. Each SpineSkin and SpineAnimation attribute ties its string field to the
 * skeleton asset named in dataField, so the inspector lists only that skeleton's skins or
 * animations. Renaming m_leftHand or m_rightHand therefore also means updating those dataField
 * strings.
 */
using UnityEngine;
using Spine.Unity;

[CreateAssetMenu(menuName = "Technique Settings/Slip Spring", fileName = "Slip Spring Settings")]
public class SlipSpringSettings : SettingsHolder
{
    public GameEvent exitTechnique;
    public GameEvent m_resetTechnique;
    public StringVar m_objectiveText;

    public TechniquePhaseController techPhaseController;

    [Space]
    [Header("Skeletons")]
    public SkeletonDataAsset m_leftHand;
    public SkeletonDataAsset m_rightHand;

    [Header("Skins")]
    [SpineSkin(dataField = "m_rightHand")]
    public string m_rightEmptySkin;
    [SpineSkin(dataField = "m_rightHand")]
    public string[] m_rightCardSkins;
    [SpineSkin(dataField = "m_rightHand")]
    public string m_rightNoSelectionSkin;
    [SpineSkin(dataField = "m_rightHand")]
    public string m_rightStartSelectionSkin;
    [SpineSkin(dataField = "m_rightHand")]
    public string m_rightEndSelectionSkin;

    [Space]
    [SpineSkin(dataField = "m_leftHand")]
    public string m_leftHandSkin;

    [Header("Animations")]
    [SpineAnimation(dataField = "m_rightHand")]
    public string m_rightEntryAnimation;
    [SpineAnimation(dataField = "m_rightHand")]
    public string m_rightExitAnimation;

    [Space]
    [SpineAnimation(dataField = "m_leftHand")]
    public string m_leftEntryAnimation;
    [SpineAnimation(dataField = "m_leftHand")]
    public string m_leftExitAnimation;


    [Space]
    [SpineAnimation(dataField = "m_leftHand")]
    public string m_leftStartSpringAnimation;
    [SpineAnimation(dataField = "m_leftHand")]
    public string m_leftEndSpringAnimation;
    [SpineAnimation(dataField = "m_leftHand")]
    public string m_leftSpringAnimation;
    [SpineAnimation(dataField = "m_leftHand")]
    public string m_leftSwitchAnimation;


    [Header("Interactions")]


    [Header("Other Settings/References")]
    public float m_inputMaxShuffleTriggerPoint;
    public float m_minSwipeSpeed;
    public float m_maxSwipeSpeed;
    public float m_minSelectionSwipeSpeed;
    public float m_maxSelectionSwipeSpeed;
    /// <summary>
    /// Both curves are plain Unity curves; nothing here limits their key range, so the reading code
    /// decides how they are sampled.
    /// </summary>
    public AnimationCurve m_swipeCurveSpeed;
    public AnimationCurve m_swipeCurveSpeedController;
    public AnimationCurve m_swipeSelectionCurveSpeed;

    [Space]
    public float m_resetShuffleDelay;
    public CardsVar m_testDeck; // for debugging individual scenes

    public CardVar m_contextCard;
    public BoolVar m_contextCardWasPreviouslyTracked;
    public BoolVar m_carriageScene;

    [Space]
    public float m_aceShowTime;
    /// <summary>
    /// Range only limits the inspector slider to 0..1; values written from code are not clamped.
    /// </summary>
    [Range(0, 1)] public float m_aceStickyIgnoreThreshold;
    [Range(0, 1)] public float m_aceStickyControllerIgnoreThreshold;

    [Space]
    [Range(0, 1)] public float m_dpadSpeedModifier;

    [Header("Introduction Settings")]
    public float m_cardsDownSpeed;

    [Header("Limbo Settings")]
    public CardVar m_limboCard;
}
