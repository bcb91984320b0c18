/*
 * Groups the shared BoolVar and IntVar assets for standard-sequence options behind one asset
 * reference, so StandardSequenceSettings can set all of them through its holder field when it is
 * enabled.
 */
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Makes the holder creatable from the asset Create menu.
/// </summary>
[CreateAssetMenu(fileName = "Standard Sequence Settings Holder", menuName = "Standard Sequence Settings Holder", order = 0)]
public class StandardSequenceSettingsHolder : ScriptableObject
{
    /// <summary>
    /// Each field references a variable asset rather than storing a value;
    /// StandardSequenceSettings.OnEnable writes into every one, so an unassigned field makes that
    /// call throw.
    /// </summary>
    public BoolVar preventWinTable;
    public BoolVar preventLoseTable;
    public IntVar winLimit;
    public IntVar loseLimit;

    public BoolVar autoDialogueWinTable;
    public BoolVar autoDialogueLoseTable;
    public BoolVar autoDialogueWinRound;
    public BoolVar autoDialogueLoseRound;
    public BoolVar autoDialogueCaught;
    public BoolVar autoDialogueLeave;

    public BoolVar autoSuspicionBarVisibility;

    public BoolVar skipBetting;
    public BoolVar allowCustomBet;
    /// <summary>
    /// Matches the names used on StandardSequenceSettings so that references saved under those
    /// names keep loading.
    /// </summary>
    [FormerlySerializedAs("autoManageMinimumBet")]
    [FormerlySerializedAs("autoRaiseMinimumBet")]
    public BoolVar autoManageBettingLimits;
    public BoolVar allowBettingCancellation;

    public BoolVar autoAwardWinnings;
    public BoolVar autoManageMoniesWhenCaught;

    public BoolVar autoUpdateLocationHistory;

    public BoolVar autoSwitchMiniscene;

    public BoolVar autoToMapTransition;

    public BoolVar ignoreInitialiseStrategyPhase;

    public BoolVar prisonOnCaught;
    public BoolVar limboOnCaught;
    public BoolVar continueOnCaught;

    public BoolVar limboOnLoseTable;
    public BoolVar prisonOnLoseTable;

    public BoolVar stopStandardSequenceAfterSceneStart;

    public BoolVar preventTableReordering;

    public BoolVar ignorePersistedSuspicion;

    public BoolVar lostRoundsCount;
}
