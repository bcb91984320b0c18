/*
 * A Unity ScriptableObject asset that holds the tuning values, shared variable references, Spine
 * animation names, sound, hint icons and preview settings for the table wipe technique. It has no
 * methods, so any behaviour comes from whatever code reads these fields.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Fentafen.Audio;

/// <summary>
/// The attribute adds a "Technique Settings/Table Wipe" entry to the editor's asset creation menu,
/// and new assets get the default name "Table Wipe Settings".
/// </summary>
[CreateAssetMenu(menuName = "Technique Settings/Table Wipe", fileName = "Table Wipe Settings")]
public class TableWipeSettings : SettingsHolder {

	public BoolVar failedTechniqueIntermediate;

	public BoolVar failedTechniqueAdvanced;

	//timing for technique
	[Space]
	public FloatVar wipeTimeVar;

	public SuitVar suit;

	public IntVar count;
	public CardValueVar cardValue;

	//array of scores for suits
	[Space]
	public FloatVar[] suitScores;

	// The card value that was gestured on.
	public CardValueVar m_gesturedCardValue;
	public BoolVar tableWipeResult;
	[Space]
	public BoolVar isLiftPosing;
	[Space]
	public bool controllerTapInteraction;
	[Space]
	public int m_interactionSwipeAmount; // pixels

	// Animations
	public Spine.Unity.SkeletonDataAsset handSkeletonAnimation;
	/// <summary>
	/// dataField makes the inspector offer animation names from handSkeletonAnimation. Because the
	/// field is named with nameof, renaming handSkeletonAnimation keeps this link in step.
	/// </summary>
	[Spine.Unity.SpineAnimation(dataField = nameof(handSkeletonAnimation))] public string enterAnim;
	[Spine.Unity.SpineAnimation(dataField = nameof(handSkeletonAnimation))] public string wipeAnim;
	[Spine.Unity.SpineAnimation(dataField = nameof(handSkeletonAnimation))] public string exitAnim;
	[Spine.Unity.SpineAnimation(dataField = nameof(handSkeletonAnimation))] public string startWipeAnim;
	public Spine.Unity.SkeletonDataAsset bodySkeletonAnimation;
	/// <summary>
	/// These body animation names are picked from bodySkeletonAnimation, not from the hand
	/// skeleton.
	/// </summary>
	[Spine.Unity.SpineAnimation(dataField = nameof(bodySkeletonAnimation))] public string bodyEnterAnim;
	[Spine.Unity.SpineAnimation(dataField = nameof(bodySkeletonAnimation))] public string bodyIdleAnim;
	[Spine.Unity.SpineAnimation(dataField = nameof(bodySkeletonAnimation))] public string bodyExitAnim;
	// Poses
	public Spine.Unity.SkeletonDataAsset frontHandSkeletonAnimation;
	/// <summary>
	/// The front-hand pose and exit names below are picked from frontHandSkeletonAnimation.
	/// Changing that asset can leave stored names that it does not contain.
	/// </summary>
	[Spine.Unity.SpineAnimation(dataField = nameof(frontHandSkeletonAnimation))] public string frontHandEnterAnim;
	[Spine.Unity.SpineAnimation(dataField = nameof(frontHandSkeletonAnimation))] public string frontHandEnterToPoseAnim;
	// Exits
	[Spine.Unity.SpineAnimation(dataField = nameof(frontHandSkeletonAnimation))] public string[] frontHandExitAnim;
	/// <summary>
	/// With an array, each element gets its own picker that draws on the same skeleton.
	/// </summary>
	[Spine.Unity.SpineAnimation(dataField = nameof(frontHandSkeletonAnimation))] public string[] poseChangeAnimations;
	[Spine.Unity.SpineAnimation(dataField = nameof(frontHandSkeletonAnimation))] public string[] liftAnimations;
	// Other
	public float handSmoothingRate;

	//boundary Line Settings
	[Space]
	public AnimationCurve[] lineBoundaryCurves;
	/// <summary>
	/// Space only adds a gap in the inspector and has no effect at runtime.
	/// </summary>
	[Space]
	public float tableSoftBoundaryRange;
	[Tooltip("X Axis is pointer distance from table center, Y Axis is corresponding distance of hand. Normalized by soft boundary range.")]
	public AnimationCurve pointerToHandCurve;
	[Space]
	public float _interactionSpacing;
	[Space]
	[Range(0, 1)]
	public float gestureMatchThreshold;
	public float m_controllerResetTime;


	// the frame rate in which the suit skin updates
	public int skinUpdateFPS;

	public SoundEffect sfxWipingLoop;

#region Hint UI
	/// <summary>
	/// Header only labels the inspector group that follows.
	/// </summary>
	[Header("Hint UIs")]
	public Sprite hintUIHeartsIcon;
	public Sprite hintUISpadesIcon;
	public Sprite hintUIDiamondsIcon;
	public Sprite hintUIClubsIcon;
#endregion

#region Preview Mode
	[Header("Preview Settings")]
	public FloatVar previewGestureScore;
	public float previewRange;
	public float previewHorCoeff;
	public float previewVerCoeff;
#endregion
}
