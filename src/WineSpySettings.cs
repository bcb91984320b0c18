/*
 * Asset of tuning for the Wine Spy peek: Spine animation names for idle, peak and steal, the lean
 * threshold and extra peak rate used to scrub the peak animation, the window slide time, the lean
 * source and how it is read, and the sync event awaited in epilogue mode.
 */
using Spine.Unity;
using UnityEngine;

[CreateAssetMenu(menuName = "Technique Settings/Wine Spy", fileName = "Wine Spy Settings")]
public class WineSpySettings : SettingsHolder {
    [SerializeField] private SkeletonDataAsset skeletonAnim;
    [SpineAnimation(dataField: nameof(skeletonAnim))]
    public string idleAnim;
    [SpineAnimation(dataField: nameof(skeletonAnim))]
    public string peakAnim;
    [Range(0f, 1f)]
    public float leanThreshold;
    [Range(0,0.2f)]
    public float extraPeakRate;
    public float windowTransitionDuration;
    public FloatRef leanAmount;
    public WinePourLeanAmountSetting leanAmountSetting;
    [SpineAnimation(dataField: nameof(skeletonAnim))]
    public string stealIdleAnim;
    [SpineAnimation(dataField: nameof(skeletonAnim))]
    public string stealAnim;
    public SyncEvent finishedTechnique;
}
