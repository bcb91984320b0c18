/*
 * ScriptableObject asset, made from the Technique Settings/Stack Hidden menu, that stores tuning
 * data: exit and reset events, a Spine skeleton with animation and skin names, swipe and scroll
 * limits, and table data.
 */
using Spine.Unity;
using UnityEngine;

[CreateAssetMenu(menuName = "Technique Settings/Stack Hidden", fileName = "Stack Hidden Settings")]
public class StackHiddenSettings : SettingsHolder
{
    public GameEvent exitTechnique;
    public GameEvent resetTechnique;

    public SkeletonDataAsset m_skeletonAnim;

    /// <summary>
    /// Every SpineAnimation and SpineSkin picker below lists names from m_skeletonAnim, so that
    /// asset must be assigned before these strings can be picked in the inspector.
    /// </summary>
    [Header("Animations")]
    [SpineAnimation(dataField = "m_skeletonAnim")]
    public string m_entryAnim;
    [SpineAnimation(dataField = "m_skeletonAnim")]
    public string m_advanceAnim;
    [SpineAnimation(dataField = "m_skeletonAnim")]
    public string m_selectAnim;
    [SpineAnimation(dataField = "m_skeletonAnim")]
    public string m_exitAnim;

    [Header("Skins")]
    [SpineSkin(dataField = "m_skeletonAnim")]
    public string[] m_packSkins;
    [SpineSkin(dataField = "m_skeletonAnim")]
    public string[] m_otherPackSkins;

    [Header("Sliders")]
    [Range(0, 20)] public float m_maximumSwipeSpeed;
    [Range(0, 20)] public float m_swipeDeadzone;

    [Header("More Settings")]
    [Range(0, 4)] public float m_interactionWaitToDisplay;
    [Space]
    [Range(0, 500)] public float m_maxScrollSpeedThreshhold;
    [Range(0, 50)] public float m_maximumScrollSpeed;
    [Range(0, 50)] public float m_maximumControllerScrollSpeed;
    [Space]
    public bool m_use52;
    [Space]
    public float m_autoScrollDuration;
    public float m_scrollSpeedDecay;
    public float m_scrollAcceleration;
    [Space]
    public TableDataVar m_tableDataRef;
    /// <summary>
    /// Defaults to 3, and the inspector limits it to 0 to 10.
    /// </summary>
    [Range(0, 10)] public int m_exitCardNumber = 3;
    [Space]
    public float m_finalShowDeckTime = 1;
}
