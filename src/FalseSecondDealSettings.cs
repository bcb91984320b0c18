/*
 * Holds, as a Unity asset created from the Technique Settings menu, the configuration for the
 * False Second Deal technique. It covers Spine skeleton data for the two hands and the table
 * players, and names of animations, events and skins drawn from those skeletons. It also holds
 * talker references, shared variable assets and numeric tuning values. The Spine attributes tie
 * each name field to one skeleton field, so the inspector offers only entries that skeleton
 * contains.
 */
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Settings file for the False Second Deal technique.
/// </summary>
[CreateAssetMenu(fileName = "False Second Deal Settings", menuName = "Technique Settings/False Second Deal")]
public class FalseSecondDealSettings : SettingsHolder
{
    public TechniquePhaseController techPhaseController;
    public StringVar m_objectiveText;
    public BoolVar m_dialogueShowing;
    public BoolVar onlyPerfectVar;

    [Header("Skeletons")]
    public SkeletonDataAsset m_leftHandSkeleton;
    public SkeletonDataAsset m_rightHandSkeleton;
    public SkeletonDataAsset m_tablePlayersSkeleton;

    [Header("Skins")]
    public List<CharacterSkinData> m_characterSkinData;

    [Header("Animations")]
    [SpineAnimation(dataField = nameof(m_tablePlayersSkeleton))]
    public string[] m_opponentIdleAnim;
    [SpineAnimation(dataField = nameof(m_leftHandSkeleton))]
    public string m_leftWaitAnim;
    [SpineAnimation(dataField = nameof(m_leftHandSkeleton))]
    public string m_leftPushAnim;
    [SpineAnimation(dataField = nameof(m_leftHandSkeleton))]
    public string m_leftReleaseAnim;
    [SpineAnimation(dataField = nameof(m_rightHandSkeleton))]
    public string m_rightNoCardAnim;
    [SpineAnimation(dataField = nameof(m_rightHandSkeleton))]
    public string m_rightHoldAnim;
    [SpineAnimation(dataField = nameof(m_rightHandSkeleton))]
    public string m_rightGrabAnim;
    [SpineAnimation(dataField = nameof(m_rightHandSkeleton))]
    public string m_rightDropAnim;
    [SpineAnimation(dataField = nameof(m_rightHandSkeleton))]
    public string m_rightPlayerDropAnim;

    [Header("Events")]
    [SpineEvent(dataField = nameof(m_rightHandSkeleton))]
    public string m_shootEvent;
    [SpineEvent(dataField = nameof(m_rightHandSkeleton))]
    public string m_dealDownEvent;

    [Header("Talkers")]
    public TalkerRef m_playerTalker;
    public TalkerRef m_partnerTalker;
    public TalkerRef m_opponentTalker;
    public TalkerRef m_customFocusTalker;

    [Header("Other")]
    [Tooltip("Used to give rhythm failure feedback in tutorials.")]
    public BoolVar m_pulsingInteractionDisplayed;
    public BoolVar hasFailedRhythm;
    /// <summary>
    /// Range limits the inspector slider to 0 to 1 for this and the reduction below; values
    /// assigned from code are not clamped by it.
    /// </summary>
    [Range(0, 1)]
    public float m_mistakeSuspicion;
    [Range(0, 1)]
    public float m_perfectSuspicionReduction;

    [Space]
    public float m_beatTime;
    public float m_animationAcceleration;

    [Space]
    public float m_labelDisplayTime;
    public Talker m_playerTalkerRef;

    [Header("Debug")]
    public TableDataRef m_tableDataDebug;

    [Header("Speed Controllers")]
    public float m_tossSpeed;
    [Range(0, 1)]
    public float m_rotationSpeed;
    [Range(0f,5f)]
    public float m_interactionTime;

    /// <summary>
    /// Marked Serializable so Unity saves and edits these structs inside the skin list.
    /// </summary>
    [System.Serializable]
    public struct CharacterSkinData
    {
        public TalkerRef[] characterName;
        /// <summary>
        /// The skeleton field is named by a string literal rather than nameof, so renaming
        /// m_tablePlayersSkeleton means updating this text by hand.
        /// </summary>
        [SpineSkin(dataField = "m_tablePlayersSkeleton")]
        public string skinName;
    }
}
