/*
 * Holds the Spine skeleton data, skin, animation and event names, and tuning values that
 * BabyFalseShuffleAct reads through its m_settings field.
 */
using Spine.Unity;
using UnityEngine;

[CreateAssetMenu(menuName = "Technique Settings/Baby False Shuffle", fileName = "Baby False Shuffle Settings")]
public class BabyFalseShuffleSettings : SettingsHolder
{
	[Header("Skeletons")]
	public SkeletonDataAsset m_leftHandSkeleton;
	public SkeletonDataAsset m_rightHandSkeleton;

	[Header("Skins")]
	[SpineSkin(dataField = nameof(m_leftHandSkeleton))]
	public string m_leftEmptySkin;
	[SpineSkin(dataField = nameof(m_rightHandSkeleton))]
	public string m_rightEmptySkin;
	[Space]
	[SpineSkin(dataField = nameof(m_leftHandSkeleton))]
	public string[] m_cardsLeftSkin;
	[SpineSkin(dataField = nameof(m_rightHandSkeleton))]
	public string[] m_cardsRightSkin;

	[Header("Animations")]
	[SpineAnimation(dataField = nameof(m_leftHandSkeleton))]
	public string m_leftShuffleAnim;
	[SpineAnimation(dataField = nameof(m_leftHandSkeleton))]
	public string m_leftDropAnim;
	[SpineAnimation(dataField = nameof(m_leftHandSkeleton))]
	public string m_leftAltDropAnim;
	[SpineAnimation(dataField = nameof(m_rightHandSkeleton))]
	public string[] m_rightShuffleAnim;
	[SpineAnimation(dataField = nameof(m_rightHandSkeleton))]
	public string m_rightDropAnim;
	[SpineAnimation(dataField = nameof(m_rightHandSkeleton))]
	public string m_rightAltDropAnim;

	[Header("Animations - Events")]
	[SpineEvent(dataField = nameof(m_rightHandSkeleton))]
	public string m_transferDownEvent;
	[SpineEvent(dataField = nameof(m_leftHandSkeleton))]
	public string m_transferUpEvent;

	[Header("Settings")]
	[Range(0f, 1f)]
	public float m_suspicionPerMistake;

	/// <summary>
	/// Read only by the act's debug run.
	/// </summary>
	public CardsVar m_testDeckRef;
	[Range(0, 52), Tooltip("How far into the deck must be shuffled before it stops being suspicious.")]
	public int m_convincingShuffleThreshold;


	public TechniquePhaseController techPhaseController;
	public GameEvent exitTechnique;
	public GameEvent notEnoughFeedback;
	public GameEvent wellDoneFeedback;
	public GameEvent tooMuchFeedback;
}
