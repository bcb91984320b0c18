/*
 * ScriptableObject asset holding what StealDeckAct reads: the sync event, lean threshold and
 * source, drop animation and window move duration, plus feedback events and suspicion values.
 */
using System;
using Spine.Unity;
using UnityEngine;

[CreateAssetMenu(fileName = "Steal Deck Settings", menuName = "Technique Settings/Steal Deck")]
public class StealDeckSettings : SettingsHolder
{
    public SyncEvent finishedTechnique;
    
    [Header("Wine Pouring")]
    [Range(0, 1)]
    public float leanThreshold;
    public FloatRef leanAmount;
    /// <summary>
    /// Selects whether leanAmount is cast directly or 0.2 is added.
    /// </summary>
    public WinePourLeanAmountSetting leanAmountSetting;
    
    [Header("Spine")]
    public SkeletonDataAsset skeletonAnim;
    [SpineAnimation(dataField = "skeletonAnim")]
    public string dropAnim;
    public float windowTransitionDuration;
    
    [Header("Feedback Events")]
    public GameEvent feedbackGoodExchange;
    public GameEvent feedbackBadExchange;
    
    [Header("Suspicion")]
    public SuspicionSystem suspicionSystem;
    [Range(0, 1)]
    public float suspicionAmountForBadExchange;
}
