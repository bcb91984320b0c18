/*
 * Holds the tuning data for a palming technique as a Unity asset made from the editor's Create
 * menu. It groups Spine skeleton assets, the animation and skin names picked from them, and the
 * limits for swipe and scroll input, so values can be edited in the inspector.
 */
using UnityEngine;
using Spine.Unity;

[CreateAssetMenu(menuName = "Technique Settings/Palming Hidden", fileName = "Palming Hidden Settings")]
public class PalmingHiddenSettings : SettingsHolder
{
	public TechniquePhaseController techPhaseController;
	public CardVar m_contextCard;
	public GameEvent m_resetTechnique;
	[Space]
	public SkeletonDataAsset m_skeletonAnim;
	public SkeletonDataAsset m_bodyAnim;
	public SkeletonDataAsset m_handAnim;
	[Space]
	[SpineAnimation( dataField: "m_skeletonAnim" )] public string m_entryAnim;
	[SpineAnimation( dataField: "m_skeletonAnim" )] public string m_advanceAnim;
	[SpineAnimation( dataField: "m_skeletonAnim" )] public string m_selectAnim;
	[SpineAnimation( dataField: "m_skeletonAnim" )] public string m_palmAnim;
	[Space]
	[SpineAnimation( dataField: "m_bodyAnim" )] public string m_bodyCutAnim;
	[SpineAnimation( dataField: "m_handAnim" )] public string m_handCutAnim;
	[Space]
	[SpineSkin( dataField: "m_skeletonAnim" )] public string[] m_palmSkins;
	[SpineSkin( dataField: "m_skeletonAnim" )] public string[] m_packSkins;
	[SpineSkin( dataField: "m_skeletonAnim" )] public string[] m_otherPackSkins;
	[Space]
	[Range(0f,20f)] public float m_maximumSwipeSpeed;
	[Range(0f,20f)] public float m_swipeDeadzone;
	[Space]
	[Range(0f,4f)] public float m_interactionWaitToDisplay;
	[Space]
	[Range(0f,500f)] public float m_maxScrollSpeedThreshhold;
	[Range(0f,50f)] public float m_maximumScrollSpeed;
	[Range(0f,50f)] public float m_maximumControllerScrollSpeed;
	[Space]
	public float m_autoScrollDuration;
	public float m_scrollSpeedDecay;
	public float m_scrollAcceleration;
	[Space]
	public bool m_use52;
	[Space]
	public TableDataVar m_tableDataRef;
}
