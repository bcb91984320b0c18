/*
 * Holds the inspector-edited data for the false cut technique as an asset made from the Create
 * menu: a hands skeleton, animation names for an honest cut and four false cut variants, pointer
 * sprites and selection colours, suspicion amounts, gestures and feedback events. It has no
 * behaviour of its own, and other code reads these public fields. Each animation string is only
 * meaningful for the skeleton assigned in m_handsSkeleton, so swapping that asset can leave the
 * names pointing at animations it lacks.
 */
using System;
using UnityEngine;
using Spine.Unity;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "False Cut Settings", menuName = "Technique Settings/False Cut")]
public class FalseCutSettings : SettingsHolder
{
    /// <summary>
    /// Every SpineAnimation dropdown below finds its animation list through this field by name, so
    /// renaming it breaks all those pickers unless each dataField string changes too.
    /// </summary>
    public SkeletonDataAsset m_handsSkeleton;

    public CardsVar m_testDeck;

    /// <summary>
    /// Each variant is split into numbered parts; mistake animations are declared only for Part02
    /// and Part03, and for the top bluff only for Part02.
    /// </summary>
    [Header("Animations - False Cut Bottom Bluff")]
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_honestCutAnim;
    [Space]
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_falseCutAnim_Part01;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_falseCutAnim_Part02;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_falseCutAnim_Part03;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_falseCutAnim_Part04;
    [Space]
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_falseCutMistakeAnim_Part02;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_falseCutMistakeAnim_Part03;

    [Header("Animations - False Cut Top Bluff")]
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_falseCutTopAnim_Part01;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_falseCutTopAnim_Part02;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_falseCutTopAnim_Part03;
    [Space]
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_falseCutTopMistakeAnim_Part02;

    [Header("Animations - False Cut Gamblers Cut")]
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_falseCutGamlersCutAnim_Part01;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_falseCutGamlersCutAnim_Part02;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_falseCutGamlersCutAnim_Part03;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_falseCutGamlersCutAnim_Part04;
    [Space]
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_falseCutGamlersCutMistakeAnim_Part02;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_falseCutGamlersCutMistakeAnim_Part03;

    [Header("Animations - False Cut Three Cut")]
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_falseCutThreeAnim_Part01;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_falseCutThreeAnim_Part02;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_falseCutThreeAnim_Part03;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_falseCutThreeAnim_Part04;
    [Space]
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_falseCutThreeMistakeAnim_Part02;
    [SpineAnimation(dataField = "m_handsSkeleton")]
    public string m_falseCutThreeMistakeAnim_Part03;

    [Header("Interactions")]
    public Sprite m_playerPointSprite;
    public Sprite m_aiPointSprite;
    public Color m_playerSelectionColor;
    public Color m_aiSelectionColor;

    [Header("Suspicion Settings")]
    [Range(0f, 1f)] public float m_failedGestureSuspicion;
    [Range(0f, 1f)] public float m_messedUpGestureSuspicion;

    [Header("Other Settings/References")]
    public FalseCutTypeVar m_performedFalseCut;
    public Gesture m_tutorialGesture;
    [Range(0f, 2f)] public float m_tutorialPointTime;
    public List<Gesture> m_gestures;
    public TechniquePhaseController techPhaseController;
    public GameEvent notEnoughFeedback;
    public GameEvent wellDoneFeedback;
    
    [Header("Controller Specific")]
    public float m_interactionFailureTime;
}
