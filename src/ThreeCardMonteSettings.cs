/*
 * A settings asset for the three card monte technique, created from the Technique Settings asset
 * menu. It holds references to a phase controller and two BoolVar objects, suspicion amounts, the
 * rhythm signal duration, a list of per-round limits, a sprite, and the Spine animation and skin
 * names for a left and a right skeleton. Every field is plain serialized data and nothing here
 * computes anything, so its meaning comes entirely from the code that reads the asset.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Spine.Unity;

/// <summary>
/// The attribute puts an entry under Technique Settings in the Create menu, so designers make
/// instances as project assets named "Three Card Monte Settings" by default.
/// </summary>
[CreateAssetMenu(fileName = "Three Card Monte Settings", menuName = "Technique Settings/Three Card Monte")]
public class ThreeCardMonteSettings : SettingsHolder
{
	/// <summary>
	/// Serializable so each round's data can be shown and saved inside the roundSettings list in
	/// the inspector.
	/// </summary>
	[System.Serializable]
	public struct RoundSettings
	{
		/// <summary>
		/// The Range attribute only limits the inspector slider to 0 to 20; values assigned from
		/// code are not clamped by it.
		/// </summary>
		[Range(0, 20)] public int maxInteractionCount;
	}
	
	/// <summary>
	/// These are references to other objects; the class only stores the links and never reads or
	/// writes them itself.
	/// </summary>
	public TechniquePhaseController techPhaseController;
	public BoolVar performedCheat;
	public BoolVar hasMadeRhythmMistake;
	/// <summary>
	/// Both suspicion amounts are edited as fractions between 0 and 1 in the inspector.
	/// </summary>
	[Range(0.0f, 1f)] public float suspicionPerMistake;
	[Range(0.0f, 1f)] public float suspicionReductionPerPerfect;
	[Space]
	[FormerlySerializedAs("choiceTime")] public float m_rhythmSignalDuration;
	/// <summary>
	/// One RoundSettings entry per round, in the order the consuming code indexes them.
	/// </summary>
	public System.Collections.Generic.List<RoundSettings> roundSettings;

	public Sprite clubsSprite;
	
	/// <summary>
	/// Each SpineAnimation attribute draws a picker of animation names from leftSkeletonAnim, but
	/// only the name string is stored, so renaming an animation in the Spine data leaves a stale
	/// string here.
	/// </summary>
	[Header("Animations")]
	public SkeletonDataAsset leftSkeletonAnim;
	[SpineAnimation(dataField = nameof(leftSkeletonAnim))] public string leftStart;
	[SpineAnimation(dataField = nameof(leftSkeletonAnim))] public string leftInitialGrab;
	[SpineAnimation(dataField = nameof(leftSkeletonAnim))] public string leftShowCards;
	[SpineAnimation(dataField = nameof(leftSkeletonAnim))] public string leftFirstDrop;
	[SpineAnimation(dataField = nameof(leftSkeletonAnim))] public string leftSecondDrop;
	[SpineAnimation(dataField = nameof(leftSkeletonAnim))] public string leftGrab;
	[SpineAnimation(dataField = nameof(leftSkeletonAnim))] public string leftDrop;
	[SpineAnimation(dataField = nameof(leftSkeletonAnim))] public string leftStop;
	[SpineAnimation(dataField = nameof(leftSkeletonAnim))] public string leftMistake;
	[SpineAnimation(dataField = nameof(leftSkeletonAnim))] public string leftFinalDrop;
	[SpineAnimation(dataField = nameof(leftSkeletonAnim))] public string leftSwapAB;
	[SpineAnimation(dataField = nameof(leftSkeletonAnim))] public string leftSwapBC;
	[SpineAnimation(dataField = nameof(leftSkeletonAnim))] public string leftSwapCA;
	[SpineAnimation(dataField = nameof(leftSkeletonAnim))] public string leftSelectA;
	[SpineAnimation(dataField = nameof(leftSkeletonAnim))] public string leftSelectB;
	
	[Space]
	public SkeletonDataAsset rightSkeletonAnim;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightStart;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightInitialGrab;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightMoveToGrabCentre;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightShowCards;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightFirstDrop;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightSecondDrop;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightDrop;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightGrab;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightStop;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightMistake;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightFinalDrop;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightFinalEarlyDrop;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightSwapAB;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightSwapBC;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightSwapCA;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightBetOnA;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightBetOnB;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightBetOnC;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightShowA;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightShowB;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightShowC;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightHideA;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightHideB;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightHideC;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightSelectB;
	[SpineAnimation(dataField = nameof(rightSkeletonAnim))] public string rightSelectC;

	[Space]
	[SpineSkin(dataField = nameof(rightSkeletonAnim))] public string queenSkin;
	[SpineSkin(dataField = nameof(rightSkeletonAnim))] public string spadesSkin;
	[SpineSkin(dataField = nameof(rightSkeletonAnim))] public string clubsSkin;
	[SpineSkin(dataField = nameof(rightSkeletonAnim))] public string startSkin;
}
