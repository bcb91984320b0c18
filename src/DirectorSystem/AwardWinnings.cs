/*
 * Settles a round's bet. It logs analytics events named from the scene and round, pays twice the
 * single bet to the player or the opponent, and updates net profit. On a player loss it also
 * lowers suspicion, then finishes at once.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Fentafen.Analytics;

namespace DirectorSystem
{
	[CreateDirectionMenu("Award Winnings")]
	class AwardWinnings : Direction, IGameEventListener
	{
		private const string AWARDING_WINNINGS = "Awarding Winnings";

		[HideInInspector, SerializeField] private SuspicionSystem suspicionSystem;
		[HideInInspector, SerializeField] private SyncEvent moneyChangeComplete;
		[SerializeField] private BoolRef playerWon;
		[SerializeField] private IntRef singleBetAmount;
		[SerializeField] private IntVar playerMoney;
		[SerializeField] private IntVar opponentMoney;
		[HideInInspector, SerializeField] private IntVar netProfit;
		[HideInInspector, SerializeField] private IntVar roundCount;
		[Space]
		[SerializeField] private bool ignoreSuspicion = false;
		[SerializeField] private BoolVar useVariableDecrease;
		[SerializeField] private FloatRef suspicionDecreaseAmount;
		[Space]
		[SerializeField] private BoolRef invertAwardedWinnings;

		private int winnings;

		public override void Start()
		{
			// The analytics below are logged before the award, so they record money totals from
			// before this payout.
			string sceneName = SceneManager.GetActiveScene().name;

			// Analytics - log result (won/lost)
			AnalyticsManager.LogEvent($"{sceneName}_Round{roundCount.value}_{(playerWon.value ? "Won" : "Lost")}");

			// Analytics - log player money
			AnalyticsManager.LogEvent($"{sceneName}_Round{roundCount.value}_PlayerMoney", $"{playerMoney.value}");

			// Analytics - log opponent money
			if (opponentMoney != null)
			{
				AnalyticsManager.LogEvent($"{sceneName}_Round{roundCount.value}_OpponentMoney", $"{opponentMoney.Ref()?.value}");
			}

			// Analytics - log bet amount
			AnalyticsManager.LogEvent($"{sceneName}_Round{roundCount.value}_BetAmount", $"{singleBetAmount.value}");

			// Do our checks and awards everyone appropriately
			winnings = singleBetAmount * 2;
			// invertAwardedWinnings swaps who gets the pot. For example, with a bet of 50 and a
			// player win, the player gains 100 and net profit gains 50; on a loss, the opponent
			// gains 100 if set and net profit drops by 50.
			if (invertAwardedWinnings.value ? !playerWon : playerWon)
			{
				playerMoney.value += winnings;
				netProfit.value += singleBetAmount;
			}
			else
			{
				if (opponentMoney != null)
				{
					opponentMoney.value += winnings;
				}
				netProfit.value -= singleBetAmount;
			}
			
			// On player lose, decrease suspicion
			if (!ignoreSuspicion && !playerWon)
			{
				// This branch is keyed on the raw playerWon value, not on the inverted payout, so
				// inverting winnings does not change when suspicion drops.
				if (useVariableDecrease.value)
					suspicionSystem.DecreaseAndSlide(suspicionDecreaseAmount);
				else
					suspicionSystem.CollapseIncompleteSegment();
			}

			Stop();
		}

		public void OnEventRaised(GameEvent raisedEvent)
		{

			moneyChangeComplete.UnregisterListener(this);
			Stop();
		}
	}
}
