/*
 * Copies a set of dealing options onto the FalseSecondDealAct of the active mini scene, then runs
 * it on the hand and table data for the given card number. It either finishes right after Run or
 * waits for finishedTechnique, and Stop unregisters under the same continueImmediately flag.
 * Validate refuses a setup where dealt cards are both cleared and stacked.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Techniques/False Second Deal")]
    class FalseSecondDeal : Direction, IGameEventListener
    {
        [SerializeField] private GameEvent finishedTechnique;
        [SerializeField] private CardsVar hand;
        [SerializeField] private TableDataRef tableData;
        [SerializeField] private int cardNumberToDeal;
        [SerializeField] private bool allowBottomDeal = false;
        [SerializeField] private bool allowSecondDeal = true;
        [SerializeField] private bool clearStateOfDealtCards = true;
        [SerializeField] private bool dealtCardsAreStacked = false;
        [SerializeField] private bool previewMode = false;
        [SerializeField] private bool dealTutorialMode = false;
        [SerializeField] private bool paintCardReminder = false;
        [SerializeField] private bool ignoreRoundhase = false;
        [SerializeField] private bool useLateDealPhase = false;
        [SerializeField] private bool overrideInitialPressSetting = false;
        [SerializeField] private bool overrideButtonDisplay = false;
        [SerializeField] private FalseSecondDealAct.FocusType focusType;
        [SerializeField] private FalseSecondDealAct.FocussedPlayer targetPlayer;
        [SerializeField] private bool continueImmediately = false;

        public override void Start()
        {
            var act = MiniSceneManager.ActiveMiniScene.GetComponent<FalseSecondDealAct>();

            if (!continueImmediately) finishedTechnique.RegisterListener(this);

            // All options are written before Run, so the run starts with this direction's
            // settings.
            act.Ref().AllowBottomDeal = allowBottomDeal;
            act.Ref().AllowSecondDeal = allowSecondDeal;
            act.Ref().ClearStateOfDealtCards = clearStateOfDealtCards;
            act.Ref().DealtCardsAreStacked = dealtCardsAreStacked;
            act.Ref().PreviewMode = previewMode;
            act.Ref().DealTutorialMode = dealTutorialMode;
            act.Ref().PaintCardReminder = paintCardReminder;
            act.Ref().IgnoreRoundPhase = ignoreRoundhase;
            act.Ref().UseLateDealPhase = useLateDealPhase;

            // ?. since I hate testing this thing and ended up breaking it.
            act.Ref()?.Run(hand, tableData, cardNumberToDeal, overrideInitialPressSetting ? overrideButtonDisplay : continueImmediately, targetPlayer, focusType);

            if (continueImmediately) Stop();
        }

        public override void Stop()
        {
            if (!continueImmediately) finishedTechnique.UnregisterListener(this);

            base.Stop();
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            Stop();
        }

        public override bool Validate()
        {
            // Clearing the state of dealt cards and marking them stacked exclude each other. That
            // conflict fails before the base checks run.
            if (clearStateOfDealtCards && dealtCardsAreStacked)
            {
                return false;
            }

            return base.Validate();
        }
    }
}
