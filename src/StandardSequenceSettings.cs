/*
 * Holds inspector-set options for a standard sequence and, whenever the component is enabled,
 * copies every one of them into the matching variable asset of a shared settings holder. The
 * holder keeps whatever the most recently enabled component wrote, so several of these components
 * can point at one holder and each takes over in turn as it is enabled. OnValidate works out, in
 * the editor, whether the caught and lose-table outcome flags have been combined in the ways it
 * checks for.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class StandardSequenceSettings : MonoBehaviour
{
    /// <summary>
    /// Shared asset that OnEnable writes into; OnEnable uses it with no null check, so leaving it
    /// unassigned makes enabling throw.
    /// </summary>
    [SerializeField]
    private StandardSequenceSettingsHolder holder;

    [SerializeField]
    private bool preventWinTable = false;

    [SerializeField]
    private bool preventLoseTable = false;

    [Space, SerializeField]
    private int winLimit = 0;

    [SerializeField]
    private int loseLimit = 0;

    [Space]
    [SerializeField]
    private bool autoDialogueWinTable = true;

    [SerializeField]
    private bool autoDialogueLoseTable = true;

    [SerializeField]
    private bool autoDialogueWinRound = true;

    [SerializeField]
    private bool autoDialogueLoseRound = true;

    [SerializeField]
    private bool autoDialogueCaught = true;

    [SerializeField]
    private bool autoDialogueLeave = true;

    [Space]
    [SerializeField]
    private bool autoSuspicionBarVisibility = true;

    [Space]
    [SerializeField]
    private bool skipBetting = false;

    [SerializeField]
    private bool allowCustomBet = true;

    /// <summary>
    /// These attributes let values serialized under either listed name load into this field, so
    /// existing scenes keep their setting.
    /// </summary>
    [FormerlySerializedAs("autoManageMinimumBet")]
    [FormerlySerializedAs("autoRaiseMinimumBet")]
    [SerializeField]
    private bool autoManageBettingLimits = true;

    [SerializeField]
    private bool allowBettingCancellation = true;

    [Space]
    [SerializeField]
    private bool autoAwardWinnings = true;

    [SerializeField]
    private bool autoManageMoniesWhenCaught = true;

    [Space]
    [SerializeField]
    private bool ignoreInitialiseStrategyPhase = true;

    [Space]
    [SerializeField]
    private bool autoUpdateLocationHistory = true;

    [Space]
    [SerializeField]
    private bool autoSwitchMiniscene = true;

    [SerializeField]
    private bool autoToMapTransition = true;

    /// <summary>
    /// OnValidate checks these three as a group for any two being set together; by default only
    /// prisonOnCaught is true.
    /// </summary>
    [Space]
    [SerializeField]
    private bool prisonOnCaught = true;

    [SerializeField]
    private bool limboOnCaught = false;

    [SerializeField]
    private bool continueOnCaught = false;

    /// <summary>
    /// OnValidate checks that these two are not both set; both default to false.
    /// </summary>
    [Space]
    [SerializeField]
    private bool limboOnLoseTable = false;

    [SerializeField]
    private bool prisonOnLoseTable = false;

    [Space]
    [FormerlySerializedAs("limboAfterSceneStart")]
    [SerializeField]
    private bool stopStandardSeqeucneAfterSceneStart = false;

    [Space]
    [SerializeField]
    private bool preventTableReordering = false;

    [Space]
    [SerializeField]
    private bool ignorePersistedSuspicion = false;

    [Space]
    [SerializeField]
    private bool lostRoundsCount = true;

    /// <summary>
    /// Runs on every enable, not once, so re-enabling the component writes its values over anything
    /// else that changed the holder in the meantime.
    /// </summary>
    private void OnEnable()
    {
        this.holder.preventWinTable.value = this.preventWinTable;
        this.holder.preventLoseTable.value = this.preventLoseTable;
        this.holder.winLimit.value = this.winLimit;
        this.holder.loseLimit.value = this.loseLimit;
        this.holder.autoDialogueWinTable.value = this.autoDialogueWinTable;
        this.holder.autoDialogueLoseTable.value = this.autoDialogueLoseTable;
        this.holder.autoDialogueWinRound.value = this.autoDialogueWinRound;
        this.holder.autoDialogueLoseRound.value = this.autoDialogueLoseRound;
        this.holder.autoDialogueCaught.value = this.autoDialogueCaught;
        this.holder.autoDialogueLeave.value = this.autoDialogueLeave;
        this.holder.autoSuspicionBarVisibility.value = this.autoSuspicionBarVisibility;
        this.holder.skipBetting.value = this.skipBetting;
        this.holder.allowCustomBet.value = this.allowCustomBet;
        this.holder.autoManageBettingLimits.value = this.autoManageBettingLimits;
        this.holder.allowBettingCancellation.value = this.allowBettingCancellation;
        this.holder.autoAwardWinnings.value = this.autoAwardWinnings;
        this.holder.autoManageMoniesWhenCaught.value = this.autoManageMoniesWhenCaught;
        this.holder.autoUpdateLocationHistory.value = this.autoUpdateLocationHistory;
        this.holder.autoSwitchMiniscene.value = this.autoSwitchMiniscene;
        this.holder.autoToMapTransition.value = this.autoToMapTransition;
        this.holder.ignoreInitialiseStrategyPhase.value = this.ignoreInitialiseStrategyPhase;
        this.holder.prisonOnCaught.value = this.prisonOnCaught;
        this.holder.limboOnCaught.value = this.limboOnCaught;
        this.holder.continueOnCaught.value = this.continueOnCaught;
        this.holder.limboOnLoseTable.value = this.limboOnLoseTable;
        this.holder.prisonOnLoseTable.value = this.prisonOnLoseTable;
        this.holder.stopStandardSequenceAfterSceneStart.value = this.stopStandardSeqeucneAfterSceneStart;
        this.holder.preventTableReordering.value = this.preventTableReordering;
        this.holder.ignorePersistedSuspicion.value = this.ignorePersistedSuspicion;
        this.holder.lostRoundsCount.value = this.lostRoundsCount;
    }

    /// <summary>
    /// Editor-time check: the first flag is true when two or more caught outcomes are set together,
    /// the second when both lose-table outcomes are set.
    /// </summary>
    private void OnValidate()
    {
        bool limboConfigInvalid = (this.prisonOnCaught && this.limboOnCaught)
                                  || (this.prisonOnCaught && this.continueOnCaught)
                                  || (this.limboOnCaught && this.continueOnCaught);
        bool loseTableConfigInvalid = this.prisonOnLoseTable && this.limboOnLoseTable;
    }
}
