/*
 * A ScriptableObject asset, created from the asset menu, that holds the skin names, animation
 * names, thresholds, banner states, sounds and timings MoneyDropAct reads. The Spine attributes
 * point the editor pickers at m_moneySkeletonData.
 */
using Fentafen.Audio;
using Spine.Unity;
using UnityEngine;

[CreateAssetMenu(menuName = "Technique Settings/Money Drop", fileName = "Money Drop Settings")]
public class MoneyDropSettings : SettingsHolder
{
    [Header("Skeletons")]
    public SkeletonDataAsset m_moneySkeletonData;
    [Header("Skins")]
    [SpineSkin(dataField = "m_moneySkeletonData")] public string[] m_betSkin;
    [SpineSkin(dataField = "m_moneySkeletonData")] public string m_betFullSkin;
    [Space]
    public CharacterSkin[] m_characterSkins;
    [Header("Animations")]
    [SpineAnimation(dataField = "m_moneySkeletonData")] public string[] m_betAnim;
    [SpineAnimation(dataField = "m_moneySkeletonData")] public string m_betFullAnim;
    [SpineAnimation(dataField = "m_moneySkeletonData")] public string[] m_opponentCollectAnim;
    /// <summary>
    /// Indexed in parallel with m_opponentCollectAnim by the threshold search in
    /// MoneyDropAct.CollectBet.
    /// </summary>
    [SpineAnimation(dataField = "m_moneySkeletonData")] public string[] m_playerCollectAnim;
    [Space]
    public int[] m_collectAnimThresholds;
    [Header("Banners")]
    public string m_InvertedBannerState;
    public string m_SurpriseLoseBannerState;
    public SoundEffect m_WonSfx;
    public SoundEffect m_LostSfx;
    [Range(0.0f, 4f)] public float m_SurpriseLoseSfxDelay;
    [Header("Settings")]
    public bool m_useFullBetSkinForAllIns;
    [Tooltip("Y = Coin Skin, X = Bet Amount")]
    public AnimationCurve m_moneyBetCurve;
    [Range(0, 5f)] public float m_postAnimWait;
    /// <summary>
    /// Time the collect animation is held on its first frame before it plays.
    /// </summary>
    [Range(0, 5f)] public float m_preCollectAnimWait;

    [System.Serializable]
    public struct CharacterSkin
    {
        public string name;
        public Talker talker;
        [SpineSkin(dataField = "m_moneySkeletonData")] public string skin;
    }
}
