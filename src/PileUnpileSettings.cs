/*
 * Holds the settings for the pile unpile technique as an asset made from the editor's Create menu.
 * It stores the left and right hand Spine skeletons, the skin, animation and event names picked
 * from them, the shuffle speed curves for each input type, the suspicion options, the cut offset,
 * a debug deck and the riffle sound. It holds only data and runs no logic of its own.
 */
using Fentafen.Audio;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Adds a Create menu entry under Technique Settings/Pile Unpile whose new assets get this default
/// file name.
/// </summary>
[CreateAssetMenu(menuName = "Technique Settings/Pile Unpile", fileName = "Pile Unpile Settings")]
public class PileUnpileSettings : SettingsHolder
{
    /// <summary>
    /// Each mode has a matching suspicion curve field further down.
    /// </summary>
    public enum SuspicionMode
    {
        EndOfClump,
        PerCard,
        Rewarding
    };

    public TechniquePhaseController techPhaseController;
    public StringVar _objectiveText;

    // Skeletons
    [Header("Skeletons")]
    public Spine.Unity.SkeletonDataAsset m_leftHandSkeleton;
    public Spine.Unity.SkeletonDataAsset m_rightHandSkeleton;

    // Skins
    [Header("Skins")]
    [Spine.Unity.SpineSkin(dataField = "m_leftHandSkeleton")]
    public string m_leftHandSkin;  // Full skin for left hand
    /// <summary>
    /// The skin picker attribute lists skins from the skeleton field it names, so these names must
    /// exist in the right hand skeleton's data.
    /// </summary>
    [Spine.Unity.SpineSkin(dataField = "m_rightHandSkeleton")]
    public string m_rightHandSkin;  // Full skin for right hand
    /// <summary>
    /// The empty skin is picked from the left hand skeleton only.
    /// </summary>
    [Space]
    [Spine.Unity.SpineSkin(dataField = "m_leftHandSkeleton")]
    public string m_emptySkin;  // Skin with no card

    [Space]
    [Spine.Unity.SpineSkin(dataField = "m_leftHandSkeleton")]
    public string[] m_leftBentCards;  // Skins with bent card
    [Spine.Unity.SpineSkin(dataField = "m_rightHandSkeleton")]
    public string[] m_rightBentCards;

    [Space]
    [Spine.Unity.SpineSkin(dataField = "m_leftHandSkeleton")]
    public string[] m_leftCardsTopSkin;  // Skin with card, but no bottom card
    [Spine.Unity.SpineSkin(dataField = "m_leftHandSkeleton")]
    public string[] m_leftCardsBottomSkin;  // Skin with card, but no top card
    [Spine.Unity.SpineSkin(dataField = "m_rightHandSkeleton")]
    public string[] m_rightCardsSkin;  // Skin with card

    [Space]
    [Spine.Unity.SpineSkin(dataField = "m_leftHandSkeleton")]
    public string[] m_leftBlurCardsSkin;  // Skins with blurry cards
    [Spine.Unity.SpineSkin(dataField = "m_rightHandSkeleton")]
    public string[] m_rightBlurCardsSkin;

    // Animations
    [Header("Animations")]
    [Spine.Unity.SpineAnimation(dataField = "m_leftHandSkeleton")]
    public string m_startAnim;
    /// <summary>
    /// Every animation and event picker reads from the left hand skeleton, so these names must
    /// exist in its data.
    /// </summary>
    [Space]
    [Spine.Unity.SpineAnimation(dataField = "m_leftHandSkeleton")]
    public string m_splitAnim;
    [Space]
    [Spine.Unity.SpineAnimation(dataField = "m_leftHandSkeleton")]
    public string m_bentAnim;
    [Space]
    [Spine.Unity.SpineAnimation(dataField = "m_leftHandSkeleton")]
    public string m_riffleAnim;
    [Space]
    [Spine.Unity.SpineAnimation(dataField = "m_leftHandSkeleton")]
    public string m_pushTogetherAnim;

    // Events
    [Header("Events")]
    [Spine.Unity.SpineEvent(dataField = "m_leftHandSkeleton")]
    public string m_splitDropEvent;
    [Spine.Unity.SpineEvent(dataField = "m_leftHandSkeleton")]
    public string m_joinHalvesEvent;

    // Settings / References
    [Header("Settings / References")]
    [Range(0f, 1f)]
    public float m_automaticRiffleSpeed;
    /// <summary>
    /// There is one shuffle speed curve per input type: controller, touch and mouse.
    /// </summary>
    public AnimationCurve m_controllerShuffleSpeedCurve;
    public AnimationCurve m_touchShuffleSpeedCurve;
    public AnimationCurve m_mouseShuffleSpeedCurve;

    [Space]
    public bool m_passiveSuspicion;
    public SuspicionMode m_suspicionMode;
    /// <summary>
    /// Curve data saved under the name m_suspicionCurve still loads into this field, so older
    /// assets keep their values.
    /// </summary>
    [FormerlySerializedAs("m_suspicionCurve")]
    public AnimationCurve m_endOfClumpSuspicionCurve;
    public AnimationCurve m_perCardSuspicionCurve;
    public AnimationCurve m_rewardingSuspicionCurve;

    // Misc
    [Header("Misc")]
    [Range(0, 10)]
    public int m_cutOffset;  // How far between the pile and riffle should the player be able to cut

    // Debug
    [Header("Debug")]
    public CardsVar m_testDeck;

    // Sound Effects
    [Header("Sound Effects")]
    public SoundEffect m_riffleSfx;
}
