/*
 * Holds editor-set configuration for the fan technique as a ScriptableObject asset, created from
 * the Technique Settings/Fan menu entry. It groups references to shared variable assets, the fan's
 * Spine skeleton with its animation names, movement and trigger thresholds, one hint icon per
 * suit, and sound effects. It has no methods, so whatever reads these fields decides how they are
 * combined.
 */
using DG.Tweening;
using Fentafen.Audio;
using Spine.Unity;
using UnityEngine;
using Random = UnityEngine.Random;

[CreateAssetMenu(menuName = "Technique Settings/Fan", fileName = "Fan Settings")]
public class FanSettings : SettingsHolder
{
    public TechniquePhaseController techPhaseController;

    public StringVar _objectiveText;

    [Space]
    public SuitVar m_suit;
    public SuitVar m_suitToSignal;
    public IntVar m_count;
    public IntVar m_countToSignal;

    [Header("Skeletons")]
    public SkeletonDataAsset m_fanSkeleton;

    [Header("Animations")]
    [SpineAnimation(dataField = "m_fanSkeleton")] public string m_closeIdleAnim;
    [Space]
    [SpineAnimation(dataField = "m_fanSkeleton")] public string m_openFan_01;
    [SpineAnimation(dataField = "m_fanSkeleton")] public string m_openFan_02;
    [SpineAnimation(dataField = "m_fanSkeleton")] public string m_openFan_03;
    [SpineAnimation(dataField = "m_fanSkeleton")] public string m_openFan_04;

    [Space]
    [SpineAnimation(dataField = "m_fanSkeleton")] public string m_idleFan_01;
    [SpineAnimation(dataField = "m_fanSkeleton")] public string m_idleFan_02;
    [SpineAnimation(dataField = "m_fanSkeleton")] public string m_idleFan_03;
    [SpineAnimation(dataField = "m_fanSkeleton")] public string m_idleFan_04;
    
    [Space]
    [SpineAnimation(dataField = "m_fanSkeleton")] public string m_startFan_01;
    [SpineAnimation(dataField = "m_fanSkeleton")] public string m_startFan_02;
    [SpineAnimation(dataField = "m_fanSkeleton")] public string m_startFan_03;
    [SpineAnimation(dataField = "m_fanSkeleton")] public string m_startFan_04;
    
    [Space]
    [SpineAnimation(dataField = "m_fanSkeleton")] public string m_endFan_01;
    [SpineAnimation(dataField = "m_fanSkeleton")] public string m_endFan_02;
    [SpineAnimation(dataField = "m_fanSkeleton")] public string m_endFan_03;
    [SpineAnimation(dataField = "m_fanSkeleton")] public string m_endFan_04;
    
    [Space]
    [SpineAnimation(dataField = "m_fanSkeleton")] public string m_fanning_01;
    [SpineAnimation(dataField = "m_fanSkeleton")] public string m_fanning_02;
    [SpineAnimation(dataField = "m_fanSkeleton")] public string m_fanning_03;
    [SpineAnimation(dataField = "m_fanSkeleton")] public string m_fanning_04;

    [Header("Settings/References")]
    [Range(0.2f, 1f)] public float m_movementSuitChangeDistance;
    [Range(0.1f, 4f)] public float m_fanTriggerThreshold;
    /// <summary>
    /// The reset threshold may be set as low as zero, while the trigger threshold cannot go below
    /// 0.1.
    /// </summary>
    [Range(0f, 4f)] public float m_fanResetTriggerThreshold;
    
    [Header("Hint UIs")]
    public Sprite hintUIHeartsIcon;
    public Sprite hintUISpadesIcon;
    public Sprite hintUIDiamondsIcon;
    public Sprite hintUIClubsIcon;

    [Header("Controller Specific")]
    public float m_controllerTriggerThreshold;
    public float m_controllerFanResetThreshold;

    [Header("Sound Effects")]
    public SoundEffect m_openSfx;
    public SoundEffect m_fanningSfx;
    public SoundEffect m_closeSfx;
}
