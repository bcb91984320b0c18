/*
 * Groups the variable assets that make up the running state of a standard sequence: round, win and
 * lose counters, net profit, branch flags and toggles. ResetState puts every one of them back to
 * its starting value.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Standard Sequence State Holder", menuName = "Standard Sequence State Holder", order = 0)]
public class StandardSequenceStateHolder : ScriptableObject
{
    [Header("Counters")]
    [SerializeField]
    private IntVar roundCounter;

    [SerializeField]
    private IntVar winCount;

    [SerializeField]
    private IntVar loseCount;

    [Header("Economy")]
    [SerializeField]
    private IntVar netProfit;

    [Header("Branch Flags")]
    [SerializeField]
    private BoolVar jumpToWinTable;

    [SerializeField]
    private BoolVar jumpToLoseTable;

    [SerializeField]
    private BoolVar jumpToCaught;

    [Header("Toggles")]
    [SerializeField]
    private BoolVar lockSuspicion;

    [SerializeField]
    private BoolVar hideSuspicion;

    [SerializeField]
    private BoolVar customCaughtWait;

    [SerializeField]
    private BoolVar allowExitTechnique;

    /// <summary>
    /// Sets the counters and profit to zero and every flag to false, except allowExitTechnique; any
    /// field left unassigned makes this throw at its line.
    /// </summary>
    public void ResetState()
    {
        this.roundCounter.value = 0;
        this.winCount.value = 0;
        this.loseCount.value = 0;
        this.netProfit.value = 0;

        this.jumpToWinTable.value = false;
        this.jumpToLoseTable.value = false;
        this.jumpToCaught.value = false;

        this.lockSuspicion.value = false;
        this.hideSuspicion.value = false;
        this.customCaughtWait.value = false;

        // The only field here whose starting value is true.
        this.allowExitTechnique.value = true;
    }
}
