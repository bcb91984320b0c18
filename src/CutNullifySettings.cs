/*
 * Holds the inspector data for the cut nullify technique as a ScriptableObject asset: debug
 * talkers, one hand skeleton with its skin, and entry, reset and honest-cut animations. It also
 * holds four multi-part animation sequences (stall, accident, hop, shift) and the technique
 * patterns list. Suspicion amounts, a rhythm-mistake flag variable and the rhythm signal duration
 * are kept here too. All animation and skin names are picked from the single m_handsSkeleton
 * asset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Fentafen.Audio;
using Spine.Unity;

[CreateAssetMenu(menuName = "Technique Settings/Cut Nullify", fileName = "Cut Nullify Settings")]
public class CutNullifySettings : SettingsHolder
{
    public TechniquePhaseController techPhaseController;
    public TalkerVar m_debugOpponentTalker;
    public Talker m_debugTalker;

    /// <summary>
    /// The only skeleton asset here, so every SpineSkin and SpineAnimation field below draws its
    /// choices from it.
    /// </summary>
    public SkeletonDataAsset m_handsSkeleton;

    [Header("Skin")]
    [SpineSkin(dataField = "m_handsSkeleton")]
    public string m_handSkin;

    [Header("Animations")]
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_entryAnim;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_resetAnim;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_honestCutAnim;

    /// <summary>
    /// The stall sequence has three parts.
    /// </summary>
    [Header("Animations - Stall")]
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_stallPart_01;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_stallPart_02;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_stallPart_03;

    /// <summary>
    /// In every sequence only middle parts have a _mistake twin: stall has one for part 02,
    /// accident and shift for 02–04, hop for 02–03. No first or last part has one.
    /// </summary>
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_stallPart_02_mistake;

    [Header("Animations - Accident")]
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_accidentPart_01;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_accidentPart_02;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_accidentPart_03;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_accidentPart_04;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_accidentPart_05;

    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_accidentPart_02_mistake;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_accidentPart_03_mistake;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_accidentPart_04_mistake;

    [Header("Animations - Hop")]
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_hopPart_01;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_hopPart_02;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_hopPart_03;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_hopPart_04;

    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_hopPart_02_mistake;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_hopPart_03_mistake;

    [Header("Animations - Shift")]
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_shiftPart_01;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_shiftPart_02;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_shiftPart_03;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_shiftPart_04;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_shiftPart_05;

    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_shiftPart_02_mistake;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_shiftPart_03_mistake;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_shiftPart_04_mistake;

    [Header("Techniques")]
    public List<CutNullifyAct.Pattern> m_techniquesData;

    [Header("Suspicion")]
    [Range(0f, 1f)] public float m_mistakeSuspicion;
    [Range(0f, 1f)] public float m_perfectRhythmReduction;

    [Header("Other")]
    public BoolVar m_hasMadeRhythmMistake;

    /// <summary>
    /// FormerlySerializedAs makes data saved under the field name m_choiceTime load into this
    /// field; the slider allows 0–5.
    /// </summary>
    [Range(0f, 5f), FormerlySerializedAs("m_choiceTime")]
    public float m_rhythmSignalDuration;
}
