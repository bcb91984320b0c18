/*
 * Holds the tunable data for the coin flip. It provides the phase and tutorial-prompt variables
 * the minigame drives, and the skeleton data that fills the skin, animation and event pickers. It
 * also holds the speed, zone-size and text-bob numbers read during play. The results variable is
 * overwritten by each Run call.
 */
using UnityEngine;
using Spine.Unity;
[CreateAssetMenu(fileName = "Coin Flip Settings", menuName = "Technique Settings/Coin Flip")]
public class CoinFlipSettings : SettingsHolder
{
    public TechniquePhaseController techPhaseController;
    public StringVar tutorialPromptController;
    public BoolVar m_resultsVar;

    [Header("Skeletons")]
    public SkeletonDataAsset m_coinSkeleton;
    [Header("Skins")]
    [SpineSkin(dataField: nameof(m_coinSkeleton))] public string m_dAlambertSkin;
    [Header("Animations")]
    [SpineAnimation(dataField: nameof(m_coinSkeleton))] public string m_switchAnim, m_headsSetAnim, m_tailsSetAnim;
    [Space][SpineAnimation(dataField: nameof(m_coinSkeleton))] public string m_headsSwingAnim, m_tailsSwingAnim;
    [Space][SpineAnimation(dataField: nameof(m_coinSkeleton))] public string m_headsBadFlatAnim, m_headsBadSpinAnim, m_headsGoodAnim, m_headsPerfectAnim;
    [Space][SpineAnimation(dataField: nameof(m_coinSkeleton))] public string m_tailsBadFlatAnim, m_tailsBadSpinAnim, m_tailsGoodAnim, m_tailsPerfectAnim;
    [SpineEvent(dataField: nameof(m_coinSkeleton))] public string m_tailsBadSpinEvent;
    [Header("Other Settings/References")]
    public float m_speedUpIncrement;
    /// <summary>
    /// Indexed by round, with rounds past the end reusing the last entry. Speeds are in slider
    /// units per second, so 0.5 takes two seconds per sweep before any speed-up.
    /// </summary>
    public float[] m_minimumMoveSpeed;
    public float m_maximumMoveSpeed;
    public AnimationCurve m_coinAnimationCurve;
    [Space]
    public float[] m_initialCorrectZoneArea;
    public float m_minimumCorrectZoneArea;
    public float m_decrementTime;
    [Header("UI Elements")]
    public float m_upperSelectionMovement;
    public float m_lowerSelectionMovement;
}
