/*
 * A ScriptableObject asset, created from the editor's asset menu, that holds the configuration for
 * a duel technique. It stores Spine skeletons and animation names for the background and both
 * fighters, endless-mode rules for growing sequence lengths, timing values, references to separate
 * variable assets, and per-round data. Its only behavior is an editor check that logs an error
 * when the two sequence-length intervals are set in a conflicting order.
 */
using DG.Tweening;
using Spine.Unity;
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Technique Settings/Duel", fileName = "Duel Settings")]
public class DuelSettings : SettingsHolder
{
    public TechniquePhaseController techPhaseController;
    [Header("Skeletons")]
    public SkeletonDataAsset m_bgSkeleton;
    public SkeletonDataAsset m_playerSkeleton;

    [Header("Animations - Background")]
    [SpineAnimation(dataField: "m_bgSkeleton")]
    public string[] m_opponentBgAnim;
    [SpineAnimation(dataField: "m_bgSkeleton")]
    public string[] m_opponentBgDisarmAnim;
    [SpineAnimation(dataField: "m_bgSkeleton")]
    public string[] m_opponentBgStartAnim;
    [SpineAnimation(dataField: "m_bgSkeleton")]
    public string[] m_opponentBgCounterAnim;
    [Space]
    [SpineAnimation(dataField: "m_bgSkeleton")]
    public string[] m_playerBgAnim;
    [SpineAnimation(dataField: "m_bgSkeleton")]
    public string[] m_playerBgDisarmAnim;
    [SpineAnimation(dataField: "m_bgSkeleton")]
    public string[] m_playerBgStartAnim;

    [Space]
    public AnimationData m_PlayerAnimations;
    public AnimationData m_OpponentAnimations;
    [Header("Endless Mode Settings")]
    public IntVar m_EndlessRoundCount;
    public IntRef m_EndlessHighScore;
	public AnimationCurve m_PerMoveTimeMultiplierAtRoundCurve;
	[Space]
    public int m_InitialMaxSequenceLength;
    public int m_RoundsBeforeIncreasingMaxSequenceLength; // Every X endless mode rounds, we increase the max length.
	[Space]
    public int m_InitialMinSequenceLength;
    public int m_RoundsBeforeIncreasingMinSequenceLength; // Every X endless mode rounds, we increase the min length.

    [Header("Settings/References")]
    public bool m_HasCounterMoves;
    public int m_CourAttackLimit;
    public float m_PerMoveTime;
    /// <summary>
    /// These references point to separate variable assets rather than plain values, so their state
    /// lives outside this settings asset.
    /// </summary>
    public BoolVar m_ResultVar;
    public IntVar m_CurrentRoundIndex;
	public IntVar m_CurrentMoveIndex;
	public BoolVar m_CounteredImproperly;
    public BoolVar m_PlayerTurn;
    public bool m_AllowDuplicates;
    [Header("Dynamic Skin")]
    public bool m_dynamicPlayerSkin = false;
    [SpineSkin( dataField: "m_playerSkeleton")]
    public string m_playerDefaultSkin;
    [SpineSkin( dataField: "m_playerSkeleton")]
    public string m_playerRichSkin;

    [Header("Rounds")]
    public RoundData[] m_Rounds;


    /// <summary>
    /// Unity calls this in the editor when the asset loads or an inspector value changes. The error
    /// fires when the min interval is the smaller one. For example, with min every 2 rounds and max
    /// every 3, after 6 rounds min has grown 3 times and max only 2, so equal starting lengths
    /// would end with min above max. It only logs the error and leaves the values unchanged.
    /// </summary>
    protected void OnValidate()
    {
        if (m_RoundsBeforeIncreasingMinSequenceLength < m_RoundsBeforeIncreasingMaxSequenceLength)
        {
            Debug.LogError("RoundsBeforeIncreasingMinSequenceLength should be less than RoundsBeforeIncreasingMaxSequenceLength! " +
                "Otherwise, min would over take max and no sequence length would be valid.");
        }
    }

    [System.Serializable]
    public struct AnimationData
    {
        [Header("Start/End")]
        [SpineAnimation( dataField: "m_playerSkeleton")] public string m_TurnStart;
        [SpineAnimation( dataField: "m_playerSkeleton")] public string m_TurnEnd;
        [Header("Attack")]
        [SpineAnimation(dataField: "m_playerSkeleton")] public string m_AttackHigh;
        [SpineAnimation(dataField: "m_playerSkeleton")] public string m_AttackMedium;
        [SpineAnimation(dataField: "m_playerSkeleton")] public string m_AttackLow;
        [Header("Defend")]
        [SpineAnimation(dataField: "m_playerSkeleton")] public string m_DefendHigh;
        [SpineAnimation(dataField: "m_playerSkeleton")] public string m_DefendMedium;
        [SpineAnimation(dataField: "m_playerSkeleton")] public string m_DefendLow;
        [Header("Disarm")]
        [SpineAnimation(dataField: "m_playerSkeleton")] public string m_DisarmHigh;
        [SpineAnimation(dataField: "m_playerSkeleton")] public string m_DisarmMedium;
        [SpineAnimation(dataField: "m_playerSkeleton")] public string m_DisarmLow;
        [Header("Defend Disarm")]
        [SpineAnimation(dataField: "m_playerSkeleton")] public string m_DefendDisarmHigh;
        [SpineAnimation(dataField: "m_playerSkeleton")] public string m_DefendDisarmMedium;
        [SpineAnimation(dataField: "m_playerSkeleton")] public string m_DefendDisarmLow;
        [Header("Counter")]
        [SpineAnimation(dataField: "m_playerSkeleton")] public string m_CounterHigh;
        [SpineAnimation(dataField: "m_playerSkeleton")] public string m_CounterMedium;
        [SpineAnimation(dataField: "m_playerSkeleton")] public string m_CounterLow;
    }
    [System.Serializable]
    public struct RoundData
    {
        public int m_Length;
        public bool m_HasCounter;
    }
}
