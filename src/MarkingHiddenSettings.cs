/*
 * Holds the tuning for a hidden-marking technique as an asset created from the editor's Technique
 * Settings menu. It stores a Spine skeleton with the animation, event and skin names picked from
 * it, plus display delays, swipe limits and scroll speeds. Only data lives here.
 */
using System;
using System.Timers;
using UnityEngine;

[CreateAssetMenu(fileName = "Mark Hidden Settings", menuName = "Technique Settings/Mark Hidden")]
public class MarkingHiddenSettings : SettingsHolder
{
    [SerializeField] public BoolRef onlyMarkOne;
    [Space()]
    [SerializeField] public Spine.Unity.SkeletonDataAsset skeletonAnim;
    /// <summary>
    /// The dataField string must match the field name skeletonAnim exactly, because the Spine
    /// attributes look that field up by name to offer their choices.
    /// </summary>
    [Spine.Unity.SpineAnimation(dataField: "skeletonAnim")] public string entryAnim;
    [Spine.Unity.SpineAnimation(dataField: "skeletonAnim")] public string exitAnim;
    [Spine.Unity.SpineAnimation(dataField: "skeletonAnim")] public string markAnim;
    [Spine.Unity.SpineAnimation(dataField: "skeletonAnim")] public string advanceAnim;
    [Spine.Unity.SpineEvent(dataField: "skeletonAnim")] public string bendEvent;
    [Spine.Unity.SpineSkin(dataField: "skeletonAnim")] public string[] packSkins;

    [Space()][Range(0f, 4f)] public float m_interactionWaitToDisplay;
    [Range(0f, 4f)] public float m_swipeInteractionWaitToDisplay;
    [Space()][Range(0f, 20f)] public float m_maximumSwipeSpeed;
    [Range(0f, 20f)] public float m_swipeDeadzone;

    [Range(0f, 500f)] public float m_maxScrollSpeedThreshhold;
    [Range(0f, 50f)] public float m_maximumScrollSpeed;
    [Range(0f, 50f)] public float m_maximumControllerScrollSpeed;

    public float m_autoScrollDuration = 0;
    public float m_scrollSpeedDecay;
    public float m_scrollAcceleration;
}
