/*
 * Asset created from the Unity create menu that holds one technique's tuning data: Spine
 * skeletons, the skin, animation and event names picked against them, suspicion scaling, hand
 * motion and boundaries, card backs, a sound and deal indices. Each Spine name attribute reads its
 * dataField sibling, so the matching skeleton asset must be assigned before its name fields show
 * choices in the inspector.
 */
using Fentafen.Audio;
using Spine.Unity;
using UnityEngine;

[CreateAssetMenu(menuName = "Technique Settings/Shiner", fileName = "Shiner Settings")]
public class ShinerSettings : SettingsHolder
{
    [Header("Skeletons")]
    public SkeletonDataAsset m_leftHandSkeleton;
    public SkeletonDataAsset m_rightHandSkeleton;
    public SkeletonDataAsset m_reflectionSkeleton;
    
    /// <summary>
    /// Both skins are chosen from the reflection skeleton, which is the only field here bound to
    /// it.
    /// </summary>
    [Header("Skins")]
    [SpineSkin(dataField = nameof(m_reflectionSkeleton))]
    public string m_defaultSkin;
    [SpineSkin(dataField = nameof(m_reflectionSkeleton))]
    public string m_cardSkin;

    [Header("Animations")]
    [SpineAnimation(dataField = nameof(m_leftHandSkeleton))]
    public string m_leftPushCardAnim;
    [SpineAnimation(dataField = nameof(m_leftHandSkeleton))]
    public string m_leftReleaseAnim;
    [SpineAnimation(dataField = nameof(m_leftHandSkeleton))]
    public string m_leftWaitAnim;
    
    [Space]
    [SpineAnimation(dataField = nameof(m_rightHandSkeleton))]
    public string m_rightGrabCardAnim;
    [SpineAnimation(dataField = nameof(m_rightHandSkeleton))]
    public string m_rightDealDownAnim;
    [SpineAnimation(dataField = nameof(m_rightHandSkeleton))]
    public string m_rightDealTossAnim;
    [SpineAnimation(dataField = nameof(m_rightHandSkeleton))]
    public string m_rightHoldCardAnim;
    [SpineAnimation(dataField = nameof(m_rightHandSkeleton))]
    public string m_rightNoCardAnim;
    
    [Space]
    [SpineAnimation(dataField = nameof(m_rightHandSkeleton))]
    public string m_reflectionHoldAnim;
    [SpineAnimation(dataField = nameof(m_rightHandSkeleton))]
    public string m_reflectionDropAnim;
    [SpineAnimation(dataField = nameof(m_rightHandSkeleton))]
    public string m_reflectionTossAnim;

    [Header("Events")]
    [SpineEvent(dataField = nameof(m_rightHandSkeleton))]
    public string m_downEvent;

    /// <summary>
    /// Range only limits the inspector slider to 0 to 1; values set from code are not clamped.
    /// </summary>
    [Header("Suspicion")]
    [Range(0, 1)]
    public float m_tableSuspicionRateMultiplier;
    
    [Header("Other Settings/References")]
    public StringVar m_tutorialPromptController;
    [Range(0,5)]
    public float m_handSmoothingRate;
    [Range(0,5)]
    public float m_autoMoveToTargetSmoothingRate;

    /// <summary>
    /// Nothing here checks that the lower bound is below the upper or the left below the right.
    /// </summary>
    [Space]
    public float m_lowerYAxisBoundary;
    public float m_upperYAxisBoundary;
    public float m_leftXAxisBoundary;
    public float m_rightXAxisBoundary;

    [Space]
    public float m_tableSoftBoundaryRange;
    [Tooltip("X Axis is pointer distance from table center, Y Axis is corresponding distance of hand. Normalized by soft boundary range.")]
    public AnimationCurve m_pointerToHandCurve;
    public float m_yOffset;
    
    [Space]
    public Sprite[] m_cardBacks;
    
    [Header("Sound Effects")]
    public SoundEffect m_tableDragSfx;
    
    [Header("UI Elements")]
    public int m_playerDealIndex;
    
    [Header("Controller Specific")]
    public float m_joystickSensitivity;
    
    /// <summary>
    /// With no header of its own, this field is drawn under the Controller Specific header in the
    /// inspector.
    /// </summary>
    public TableDataRef table;
    [Header("Preview Settings")]
    public int m_previewDealIndex;
}
