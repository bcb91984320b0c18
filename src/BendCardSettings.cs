/*
 * Holds the inspector-set data for the bend-card technique as an asset made from the Technique
 * Settings/Bend Card menu. Its public fields fall into a first part (hand skeleton, rearrange
 * skins and animations, debug hand) and a second part (side-hand, bend-card and shadow skeletons
 * with their animations, a drag sound, and hand movement limits). Each Spine attribute ties a name
 * string to the skeleton data asset named in its dataField. The inspector can then offer only
 * skins, animations or events found in that asset.
 */
using Fentafen.Audio;
using UnityEngine;

[CreateAssetMenu(menuName = "Technique Settings/Bend Card", fileName = "Bend Card Settings")]
public class BendCardSettings : SettingsHolder
{
    public TechniquePhaseController techPhaseController;
    public CardVar contextCard;

    /// <summary>
    /// Both stacked headers are drawn above m_handSkeleton, labelling the first part and its
    /// skeleton group.
    /// </summary>
    [Header("FIRST PART")]

    [Header("Skeletons")]
    public Spine.Unity.SkeletonDataAsset m_handSkeleton = null;

    [Header("Skins")]
    [Spine.Unity.SpineSkin(dataField: nameof(m_handSkeleton))] public string m_bendCardSkin;
    /// <summary>
    /// Several skin names from m_handSkeleton, kept apart from the single bend-card skin above.
    /// </summary>
    [Spine.Unity.SpineSkin(dataField: nameof(m_handSkeleton))] public string[] m_handRearrangeSkins = null;

    [Header("Animations - Static")]
    [Spine.Unity.SpineAnimation(dataField: nameof(m_handSkeleton))] public string[] m_staticAnim = null;

    [Header("Animations - Rearrange")]
    [Spine.Unity.SpineAnimation(dataField: nameof(m_handSkeleton))] public string[] m_rearrangeAnim = null;
    [Spine.Unity.SpineAnimation(dataField: nameof(m_handSkeleton))] public string[] m_selectAndPlayAnim = null;

    [Header("Events")]
    [Spine.Unity.SpineEvent(dataField: nameof(m_handSkeleton))] public string m_rearrangeEvent = null;

    public bool m_hideLowConstraintUIInitially = false;
	/// <summary>
	/// Debug inputs: a starting card count and a hand of cards.
	/// </summary>
	public int m_debugStartGameCardAmount = 0;
    public CardsVar m_debugHandCards = null;

    [Space]
    [Header("SECOND PART")]

    [Header("Skeletons")]
    public Spine.Unity.SkeletonDataAsset m_sideHandSkeleton = null;
    public Spine.Unity.SkeletonDataAsset m_bendCardSkeleton = null;
    public Spine.Unity.SkeletonDataAsset m_sideHandShadowSkeleton = null;

    [Header("Skins")]
    [Spine.Unity.SpineSkin(dataField: nameof(m_bendCardSkeleton))]  public string m_emptyCardSkin;
    [Spine.Unity.SpineSkin(dataField: nameof(m_bendCardSkeleton))]  public string m_cardSkin;
    [Spine.Unity.SpineSkin(dataField: nameof(m_sideHandSkeleton))]  public string m_initialSkin;

    [Header("Animations")]
    [Spine.Unity.SpineAnimation(dataField: nameof(m_sideHandSkeleton))] public string m_bendEntryAnim;
    [Spine.Unity.SpineAnimation(dataField: nameof(m_sideHandSkeleton))]  public string m_bendAnim;
    /// <summary>
    /// Forward and backward drop animations, each with a matching shadow animation further down.
    /// </summary>
    [Spine.Unity.SpineAnimation(dataField: nameof(m_sideHandSkeleton))]  public string m_forwardDropAnim;
    [Spine.Unity.SpineAnimation(dataField: nameof(m_sideHandSkeleton))] public string m_backwardDropAnim;

    [Spine.Unity.SpineAnimation(dataField: nameof(m_sideHandShadowSkeleton))]  public string m_bendEntryShadowAnim;
    [Spine.Unity.SpineAnimation(dataField: nameof(m_sideHandShadowSkeleton))]  public string m_bendShadowAnim;
    [Spine.Unity.SpineAnimation(dataField: nameof(m_sideHandShadowSkeleton))] public string m_forwardDropShadowAnim;
    [Spine.Unity.SpineAnimation(dataField: nameof(m_sideHandShadowSkeleton))] public string m_backwardDropShadowAnim;

    /// <summary>
    /// Card-skeleton animations: a fall, a flat pose, and high, medium and low variants for each
    /// bend direction.
    /// </summary>
    [Spine.Unity.SpineAnimation(dataField: nameof(m_bendCardSkeleton))]  public string m_cardFallAnim;
    [Spine.Unity.SpineAnimation(dataField: nameof(m_bendCardSkeleton))]  public string m_cardFlatAnim;
    [Spine.Unity.SpineAnimation(dataField: nameof(m_bendCardSkeleton))] public string m_forwardHighAnim;
    [Spine.Unity.SpineAnimation(dataField: nameof(m_bendCardSkeleton))]  public string m_forwardMediumAnim;
    [Spine.Unity.SpineAnimation(dataField: nameof(m_bendCardSkeleton))]  public string m_forwardLowAnim;
    [Spine.Unity.SpineAnimation(dataField: nameof(m_bendCardSkeleton))] public string m_backwardHighAnim;
    [Spine.Unity.SpineAnimation(dataField: nameof(m_bendCardSkeleton))]  public string m_backwardMediumAnim;
    [Spine.Unity.SpineAnimation(dataField: nameof(m_bendCardSkeleton))]  public string m_backwardLowAnim;

    [Header("Sound Effects")]
    public SoundEffect m_bendDragSfx;

    [Header("Settings")]
    public Vector3 m_startHandPosition = default;
    public float m_handSmoothingRate = 0;
    /// <summary>
    /// Lower and upper y plus left and right x bounds for the hand; m_tableSoftBoundaryRange sits
    /// alongside them as a separate distance.
    /// </summary>
    public float m_lowerYAxisBoundary = 0;
    public float m_upperYAxisBoundary = 0;
    public float m_leftXAxisBoundary = 0;
    public float m_rightXAxisBoundary = 0;
    public float m_tableSoftBoundaryRange = 0;
    public AnimationCurve m_pointerToHandCurve;

    /// <summary>
    /// Range(0, 4) gives the inspector a slider limited to 0 to 4; values assigned from code are
    /// not clamped.
    /// </summary>
    [Range(0, 4)] public float m_joystickSensitivity;
	public string m_bendBoneName = null;

	[Space]
    public float m_feedbackDisplayTime = 0;

    [Header("Settings")]
	public bool m_displayHighAndLowConstraints = true;

}
