/*
 * Plays a Spine money-pile animation in two phases for one bet. RunBet builds the bet skin and
 * plays the deal animation. RunResults later adds the result skin, sets the banner states and
 * sounds, and plays a collect animation toward whoever takes the money. Both phases get a skin
 * index from m_betAmount through BetAmountToSkinIndex, so RunBet must run first to store the
 * current bet and full-bet flag. Each entry point sets enabled to true, and the coroutine it
 * starts sets it back to false after its animation and the settings wait.
 */
using Fentafen.Audio;
using Spine.Unity;
using System.Collections;
using UI;
using UnityEngine;

public class MoneyDropAct : Technique
{
    /// <summary>
    /// These buttons let the editor run each phase with the debug fields below instead of real game
    /// input.
    /// </summary>
    [InspectorButton(nameof(DebugBetRun), typeof(MoneyDropAct))]
    [InspectorButton(nameof(DebugRoundResultRun), typeof(MoneyDropAct))]
    [SerializeField] private MoneyDropSettings m_settings;
    [Header("Skeletons")]
    [SerializeField] private SkeletonAnimation m_moneySkeletonData;
    [Space]
    [SerializeField, SpineSkin(dataField = "m_moneySkeletonData")] private string m_winCollectionSkin;
    [SerializeField, SpineSkin(dataField = "m_moneySkeletonData")] private string m_opponentSkin;
    [Header("Banners")]
    [SerializeField] private UIShowable m_WonBanner;
    [SerializeField] private UIAnimations m_WonBannerAnims;
    [SerializeField] private UIShowable m_LostBanner;
    [SerializeField] private UIAnimations m_LostBannerAnims;
    [Header("Debug")]
    [SerializeField] private int m_debugBetNumber;
    [SerializeField] private bool m_debugWinRound;
    [SerializeField] private bool m_debugIsLosingDesirable;
    [SerializeField] private bool m_debugIsLosingSurprise;

    /// <summary>
    /// Zero-based bet amount that RunBet stores and that RunResults and both coroutines read back.
    /// A betNumber of 1 is stored as 0.
    /// </summary>
    private int m_betAmount;
    private bool m_fullBet;
    /// <summary>
    /// Set by RunResults and read by CollectBet to pick the player or opponent collect animation.
    /// </summary>
    private bool m_shouldPlayerCollectMoney;
    public override string TechniqueName => "Money Drop";
    private Spine.AnimationState m_moneyAnimState => m_moneySkeletonData.AnimationState;

    protected override void _OnEnable()
    {
        base._OnEnable();
        // Both banners are hidden again each time the act is enabled, so a banner from the last
        // round does not carry over.
        m_WonBanner.Ref()?.Hide(true);
        m_LostBanner.Ref()?.Hide(true);
    }

    private void DebugBetRun()
    {
        RunBet(m_debugBetNumber, false);
    }

    private void DebugRoundResultRun()
    {
        RunResults(m_debugWinRound, m_debugIsLosingDesirable, m_debugIsLosingSurprise, Talker.GetTalkerByName("opponent"));
    }

    public void RunBet(int betNumber, bool fullBet)
    {
        enabled = true;
        m_betAmount = betNumber - 1;   // we start the index at 0
        // When m_useFullBetSkinForAllIns is off, fullBet is ignored and the bet skin for the bet
        // amount is used.
        m_fullBet = m_settings.m_useFullBetSkinForAllIns ? fullBet : false;
        m_moneySkeletonData.Initialize(true); // We do this to reset the skeleton from the last run.
        // A new empty skin is built on every run, so attachments from the last run's skins are not
        // kept. AddAttachments then copies in only the chosen bet skin.
        m_moneySkeletonData.Skeleton.SetSkin(new Spine.Skin("displaySkin"));

        int playerCount = BetAmountToSkinIndex(m_betAmount);
        m_moneySkeletonData.Skeleton.Skin.AddAttachments(m_moneySkeletonData.Skeleton.Data.FindSkin(m_fullBet ? m_settings.m_betFullSkin : m_settings.m_betSkin[playerCount]));
        // The slots are reset to the setup pose so they take the new skin's attachments before the
        // deal animation starts.
        m_moneySkeletonData.Skeleton.SetSlotsToSetupPose();
        m_moneySkeletonData.Skeleton.UpdateCache();

        StartCoroutine(DealBet());
    }

    /// <summary>
    /// Rounds the curve's Y at the bet amount and shifts it to zero-based: a curve value of 2.4
    /// rounds to 2 and gives index 1. The upper clamp is the last index of m_betSkin, so a
    /// curve value above Length still maps to the largest bet skin.
    /// </summary>
    private int BetAmountToSkinIndex(int betAmount) => Mathf.Clamp(Mathf.RoundToInt(m_settings.m_moneyBetCurve.Evaluate(betAmount)) - 1, 0, m_settings.m_betSkin.Length - 1);

    public void RunResults(bool isOutcomeDesirable, bool isLosingDesirable, bool isLosingSurprise, Talker character)
    {
        enabled = true;
        // Losing being desirable inverts the outcome. For example, isOutcomeDesirable false with
        // isLosingDesirable true means the player collects.
        m_shouldPlayerCollectMoney = isLosingDesirable ? !isOutcomeDesirable : isOutcomeDesirable;

        int playerCount = BetAmountToSkinIndex(m_betAmount);
        // The fresh skin starts empty, so the same bet skin as in RunBet is added again before the
        // result skin.
        m_moneySkeletonData.Skeleton.SetSkin(new Spine.Skin("displaySkin2"));
        m_moneySkeletonData.Skeleton.Skin.AddAttachments(m_moneySkeletonData.Skeleton.Data.FindSkin(m_fullBet ? m_settings.m_betFullSkin : m_settings.m_betSkin[playerCount]));

        // Each flag either applies its banner state or removes it, so a state left over from an
        // earlier round is cleared.
        if (isLosingDesirable)
        {
            m_WonBannerAnims.Ref()?.Apply(m_settings.m_InvertedBannerState);
            m_LostBannerAnims.Ref()?.Apply(m_settings.m_InvertedBannerState);
        }
        else
        {
            m_WonBannerAnims.Ref()?.Remove(m_settings.m_InvertedBannerState);
            m_LostBannerAnims.Ref()?.Remove(m_settings.m_InvertedBannerState);
        }
        // On a surprise loss the lost sound plays after the settings delay, and the normal banner
        // and sound step below is skipped.
        if (isLosingSurprise)
        {
            m_WonBannerAnims.Ref()?.Apply(m_settings.m_SurpriseLoseBannerState);
            m_LostBannerAnims.Ref()?.Apply(m_settings.m_SurpriseLoseBannerState);
            m_settings.m_LostSfx.Ref()?.Play(delay: m_settings.m_SurpriseLoseSfxDelay);
        }
        else
        {
            m_WonBannerAnims.Ref()?.Remove(m_settings.m_SurpriseLoseBannerState);
            m_LostBannerAnims.Ref()?.Remove(m_settings.m_SurpriseLoseBannerState);
        }

        var resultSkin = m_shouldPlayerCollectMoney ? m_moneySkeletonData.Skeleton.Data.FindSkin(m_winCollectionSkin) : m_moneySkeletonData.Skeleton.Data.FindSkin(m_opponentSkin);
        m_moneySkeletonData.Skeleton.Skin.AddAttachments(resultSkin);

        if (!isLosingSurprise)
        {
            // The banner follows isOutcomeDesirable, not m_shouldPlayerCollectMoney, so an
            // inverted round can show "won" while the opponent's collect animation plays.
            if (isOutcomeDesirable)
            {
                m_WonBanner.Ref()?.Show(false);
                m_settings.m_WonSfx.Ref()?.Play();
            }
            else
            {
                m_LostBanner.Ref()?.Show(false);
                m_settings.m_LostSfx.Ref()?.Play();
            }
        }

        m_moneySkeletonData.Skeleton.UpdateCache();

        StartCoroutine(CollectBet());
    }

    private IEnumerator DealBet()
    {
        int playerCount = BetAmountToSkinIndex(m_betAmount);
        // The bet animation uses the same index as the bet skin, so m_betAnim needs an entry for
        // every index m_betSkin can reach.
        var track = m_moneyAnimState.SetAnimation(0, m_fullBet ? m_settings.m_betFullAnim : m_settings.m_betAnim[playerCount], false);
        yield return new WaitForSpineAnimationComplete(track);

        yield return new WaitForSeconds(m_settings.m_postAnimWait);

        enabled = false;
    }

    private IEnumerator CollectBet()
    {
        int playerCount = BetAmountToSkinIndex(m_betAmount);

        // Picks the first threshold above the skin index. With thresholds {2, 5}, index 0 gives 0,
        // index 3 gives 1, and index 7 runs past the end and keeps the last index, 1. An empty
        // array leaves 0.
        int index = 0;
        for (int i = 0; i < m_settings.m_collectAnimThresholds.Length; i++)
        {
            index = i;
            if (playerCount < m_settings.m_collectAnimThresholds[i])
            {
                break;
            }
        }

        // Both collect arrays are indexed by that result, so they need at least as many entries as
        // the threshold array has, and at least one.
        string anim = m_shouldPlayerCollectMoney ? m_settings.m_playerCollectAnim[index] : m_settings.m_opponentCollectAnim[index];

        var track = m_moneyAnimState.SetAnimation(0, anim, false);
        // A time scale of zero holds the animation on its first frame during the pre-collect wait.
        // The completion wait counts only after the time scale is restored.
        m_moneyAnimState.TimeScale = 0;
        yield return new WaitForSeconds(m_settings.m_preCollectAnimWait);
        m_moneyAnimState.TimeScale = 1;

        yield return new WaitForSpineAnimationComplete(track);

        yield return new WaitForSeconds(m_settings.m_postAnimWait);

        enabled = false;
    }

    private void OnValidate()
    {
    }
}
