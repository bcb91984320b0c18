/*
 * Asset holding the tuning CopCutAct reads: the phase controller it reports to, the debug deck and
 * talkers, the skeleton data that the skin and animation pickers draw names from, the clips and
 * the suspicion amounts.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Spine.Unity;

[CreateAssetMenu(menuName = "Technique Settings/Cop Cut", fileName = "Cop Cut Settings")]
public class CopCutSettings : SettingsHolder
{
    public TechniquePhaseController techPhaseController;

    //debug
    public CardsVar m_debugDeck = null;
    public TalkerVar m_debugOpponentTalker = null;
    public Talker m_debugTalker = null;

    [Header("Skeletons")]
    public SkeletonDataAsset m_handsSkeleton = null;

    [Header("Skin")]
    [SpineSkin(dataField : "m_handsSkeleton")]
    public string m_handSkin = null;


    /// <summary>
    /// Part00 and part01 play first; one of the three part02 clips then closes the run, chosen by
    /// the rhythm result.
    /// </summary>
    [Header("Animations")]
    [SpineAnimation(dataField:"m_handsSkeleton")]
    public string m_anim_part00 = null;
    [SpineAnimation(dataField:"m_handsSkeleton")]
    public string m_anim_part01 = null;
    [SpineAnimation(dataField:"m_handsSkeleton")]
    public string m_anim_perfect_part02 = null;
    [SpineAnimation(dataField:"m_handsSkeleton")]
    public string m_anim_clumsy_part02 = null;
    [SpineAnimation(dataField:"m_handsSkeleton")]
    public string m_anim_mistake_part02 = null;

    [Header("Suspicion")]
    [Range(0.0f, 1.0f)]
    public float m_clumsyCopSuspicion = 0.0f;
    [Range(0.0f, 1.0f)]
    public float m_perfectRhythmReduction;

    /// <summary>
    /// Length in seconds of the rhythm window, also used to slow or time part01;
    /// FormerlySerializedAs keeps values saved under the old field name.
    /// </summary>
    [Header("Settings")]
    [Range(0.1f, 5.0f)]
    [FormerlySerializedAs("m_choiceTime")]
    public float m_rhythmSignalDuration;
  
}
