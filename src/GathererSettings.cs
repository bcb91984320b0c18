/*
 * Holds the tunable data for the gatherer technique as an asset made from the Unity Create menu:
 * Spine skeleton assets, the skin and animation names chosen from them, per-character table skins,
 * a graph of linked points, timing values and a pickup sound. It has no methods, so other code
 * reads its public fields directly. Each skin or animation string is tied to one skeleton field by
 * the name in its attribute's dataField, so the inspector offers only that skeleton's names. Card
 * visuals come in seven position groups (bottom left, right and centre, top left, right and
 * centre, and left), each held as a string array.
 */
using DG.Tweening;
using Fentafen;
using Fentafen.Audio;
using Spine;
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// fileName is the default name of a new asset, and menuName is its path under the Create menu.
/// </summary>
[CreateAssetMenu(fileName = "Gatherer Settings", menuName = "Technique Settings/Gatherer")]
public class GathererSettings : SettingsHolder {
	#region structs
	[System.Serializable]
	public struct CharacterSkinData {
		public TalkerRef[] characterName;
		public bool sideCharacter;
		[SpineSkin(dataField = "m_opponentTableSkeleton")]
		public string skinName;
		[SpineSkin(dataField = "m_sideTableSkeleton")]
		public string sideSkinName;

	}
	[System.Serializable]
	public struct PointConnections {
		public int id;
		public List<PointData> connections;
	}
	[System.Serializable]
	public struct PointData {
		public int id;
		public float minAngle;
		public float maxAngle;
		public List<int> leftConnections;
		public List<int> rightConnections;
	}
	#endregion structs

	#region variables

	#region external settings

	public TechniquePhaseController techPhaseController;

	/// <summary>
	/// The six skeleton fields below are looked up by their exact names in the dataField strings
	/// further down, so renaming one without updating those strings leaves its skin or animation
	/// dropdowns with no skeleton to read.
	/// </summary>
	[Header("Skeletons")]
	public SkeletonDataAsset m_cards;
	public SkeletonDataAsset m_cardsHighlight;
	public SkeletonDataAsset m_leftHand;
	public SkeletonDataAsset m_rightHand;
	public SkeletonDataAsset m_sideTableSkeleton;
	public SkeletonDataAsset m_opponentTableSkeleton;
	#endregion external settings

	#region skins
	[Header("Skins")]
	[SpineSkin(dataField = "m_leftHand")] public string m_leftEmptyHandSkin;
	[SpineSkin(dataField = "m_leftHand")] public string m_leftCardHandSkin;

	[SpineSkin(dataField = "m_rightHand"), Space] public string m_rightEmptyHandSkin;
	[SpineSkin(dataField = "m_rightHand")] public string m_rightCardHandSkin;

	/// <summary>
	/// Each card array starts with three entries, but Unity replaces this default with whatever
	/// length is saved in the asset, so the size of three holds only for a new or reset asset. The
	/// highlight skin arrays also take their names from m_cards, not m_cardsHighlight.
	/// </summary>
	[SpineSkin(dataField = "m_cards"), Space] public string[] m_cardsBottomCentreSkins = new string[3];
	[SpineSkin(dataField = "m_cards")] public string[] m_cardsBottomLeftSkins = new string[3];
	[SpineSkin(dataField = "m_cards")] public string[] m_cardsBottomRightSkins = new string[3];
	[SpineSkin(dataField = "m_cards")] public string[] m_cardsTopCentreSkins = new string[3];
	[SpineSkin(dataField = "m_cards")] public string[] m_cardsTopLeftSkins = new string[3];
	[SpineSkin(dataField = "m_cards")] public string[] m_cardsTopRightSkins = new string[3];
	[SpineSkin(dataField = "m_cards")] public string[] m_cardsLeftSkins = new string[3];
	[SpineSkin(dataField = "m_cards"), Space] public string[] m_cardsHighlightBottomCentreSkins = new string[3];
	[SpineSkin(dataField = "m_cards")] public string[] m_cardsHighlightBottomLeftSkins = new string[3];
	[SpineSkin(dataField = "m_cards")] public string[] m_cardsHighlightBottomRightSkins = new string[3];
	[SpineSkin(dataField = "m_cards")] public string[] m_cardsHighlightTopCentreSkins = new string[3];
	[SpineSkin(dataField = "m_cards")] public string[] m_cardsHighlightTopLeftSkins = new string[3];
	[SpineSkin(dataField = "m_cards")] public string[] m_cardsHighlightTopRightSkins = new string[3];
	[SpineSkin(dataField = "m_cards")] public string[] m_cardsHighlightLeftSkins = new string[3];

	[Space]
	public List<CharacterSkinData> m_characterSkinData;
	#endregion skins

	#region animations

	/// <summary>
	/// The hand animation arrays have no initializer, so on a new asset they start empty and any
	/// code indexing them has to cope with a length of zero.
	/// </summary>
	[Header("Animations - Left")]
	[SpineAnimation(dataField = "m_leftHand")] public string[] m_leftHandBottomLeftAnimation;
	[SpineAnimation(dataField = "m_leftHand")] public string[] m_leftHandBottomRightAnimation;
	[SpineAnimation(dataField = "m_leftHand")] public string[] m_leftHandBottomCentreAnimation;
	[SpineAnimation(dataField = "m_leftHand")] public string[] m_leftHandTopLeftAnimation;
	[SpineAnimation(dataField = "m_leftHand")] public string[] m_leftHandTopRightAnimation;
	[SpineAnimation(dataField = "m_leftHand")] public string[] m_leftHandTopCentreAnimation;
	[SpineAnimation(dataField = "m_leftHand")] public string[] m_leftHandLeftAnimation;

	[Header("Animations - Right")]
	[SpineAnimation(dataField = "m_rightHand")] public string[] m_rightHandBottomLeftAnimation;
	[SpineAnimation(dataField = "m_rightHand")] public string[] m_rightHandBottomRightAnimation;
	[SpineAnimation(dataField = "m_rightHand")] public string[] m_rightHandBottomCentreAnimation;
	[SpineAnimation(dataField = "m_rightHand")] public string[] m_rightHandTopLeftAnimation;
	[SpineAnimation(dataField = "m_rightHand")] public string[] m_rightHandTopRightAnimation;
	[SpineAnimation(dataField = "m_rightHand")] public string[] m_rightHandTopCentreAnimation;
	[SpineAnimation(dataField = "m_rightHand")] public string[] m_rightHandLeftAnimation;

	/// <summary>
	/// Unlike the card skins, the highlight, select and darken animation names all come from the
	/// m_cardsHighlight skeleton.
	/// </summary>
	[Header("Animations - Card Highlights")]
	[SpineAnimation(dataField = "m_cardsHighlight")] public string[] m_bottomLeftHighlightAnim = new string[3];
	[SpineAnimation(dataField = "m_cardsHighlight")] public string[] m_bottomRightHighlightAnim = new string[3];
	[SpineAnimation(dataField = "m_cardsHighlight")] public string[] m_bottomCentreHighlightAnim = new string[3];
	[SpineAnimation(dataField = "m_cardsHighlight")] public string[] m_topLeftHighlightAnim = new string[3];
	[SpineAnimation(dataField = "m_cardsHighlight")] public string[] m_topRightHighlightAnim = new string[3];
	[SpineAnimation(dataField = "m_cardsHighlight")] public string[] m_topCentreHighlightAnim = new string[3];
	[SpineAnimation(dataField = "m_cardsHighlight")] public string[] m_leftHighlightAnim = new string[3];

	[Header("Animations - Card Selection")]
	[SpineAnimation(dataField = "m_cardsHighlight")] public string[] m_bottomLeftSelectAnim = new string[3];
	[SpineAnimation(dataField = "m_cardsHighlight")] public string[] m_bottomRightSelectAnim = new string[3];
	[SpineAnimation(dataField = "m_cardsHighlight")] public string[] m_bottomCentreSelectAnim = new string[3];
	[SpineAnimation(dataField = "m_cardsHighlight")] public string[] m_topLeftSelectAnim = new string[3];
	[SpineAnimation(dataField = "m_cardsHighlight")] public string[] m_topRightSelectAnim = new string[3];
	[SpineAnimation(dataField = "m_cardsHighlight")] public string[] m_topCentreSelectAnim = new string[3];
	[SpineAnimation(dataField = "m_cardsHighlight")] public string[] m_leftSelectAnim = new string[3];

	[Header("Animations - Card Darken")]
	[SpineAnimation(dataField = "m_cardsHighlight")] public string[] m_bottomLeftDarkenAnim = new string[3];
	[SpineAnimation(dataField = "m_cardsHighlight")] public string[] m_bottomRightDarkenAnim = new string[3];
	[SpineAnimation(dataField = "m_cardsHighlight")] public string[] m_bottomCentreDarkenAnim = new string[3];
	[SpineAnimation(dataField = "m_cardsHighlight")] public string[] m_topLeftDarkenAnim = new string[3];
	[SpineAnimation(dataField = "m_cardsHighlight")] public string[] m_topRightDarkenAnim = new string[3];
	[SpineAnimation(dataField = "m_cardsHighlight")] public string[] m_topCentreDarkenAnim = new string[3];
	[SpineAnimation(dataField = "m_cardsHighlight")] public string[] m_leftDarkenAnim = new string[3];
	#endregion animations

	#region misc settings

	[Header("Settings")]
	public	TableDataVar			m_tableData;
	public BoolVar isShowingHintUI;
	public bool					m_controllerLabelUI = true;

	/// <summary>
	/// Range only bounds the inspector slider, for example 0 to 5 seconds here with a default of 1;
	/// values assigned from code are not clamped.
	/// </summary>
	[Range(0f, 5f)] public float m_pickupDelayTime = 1.0f;
	[Range(0f, 0.5f)] public float m_highlightDelay = 0.15f;

	/// <summary>
	/// Edited in the inspector as a list of PointConnections, each holding its own list of
	/// PointData.
	/// </summary>
	public List<PointConnections> m_connections;

	[Header("Introduction Settings")]
	public float m_cardsDownSpeed = 0.2f;
	[Range(0f, 1f)] public float m_alphaValue = 1f;
	[Range(0f, 5f)] public float m_bgFadeTime = 3f;
	public IntVar m_introSelectedClumpID;
	#endregion misc settings

	#region sound effects
	[Header("Sound Effects")]
	public SoundEffect m_pickupSfx;
	#endregion sound effects
	#endregion variables
}
