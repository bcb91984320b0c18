/*
 * Shows a camp-fund donation on top of TransactionUI with cancellation disabled. `Minimum` is
 * treated as the Comte's share and anything above it as the player's. Each amount change updates
 * both labels and picks portrait moods by comparing the two shares. Finish writes the player's
 * share, the running total and this round's contribution into IntVars before the base finish runs.
 */
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class CampFundUI : TransactionUI
{
#pragma warning disable
	public static readonly Data Preset = new Data(
		"TRANSACTION_CAMPFUND",
		"TRANSACTION_DONATE",
		"TRANSACTION_NODONATE",
		"TRANSACTION_NODONATE");

	[Header("Components")]
	[SerializeField] private TMP_Text m_ComteAmountLabel;
	[SerializeField] private TMP_Text m_PlayerAmountLabel;
	[SerializeField] private Image m_ComtePortrait;
	[SerializeField] private Image m_PlayerPortrait;

	[Header("Settings")]
	[SerializeField] private Talker m_ComteTalker;
	[SerializeField] private Talker m_PlayerTalker;

	[Header("Vars")]
	[SerializeField] private IntVar m_PlayerDonation;
	[SerializeField] private IntVar m_TotalDonated;
	[SerializeField] private IntVar m_PlayerContributionThisTime;
	
	private string m_ComteMood;
	private string m_PlayerMood;

	#region Exposed Functions
	
	public BoolVar Show(
		Data data,
		int price,
		bool isAdjustable = true,
		int minimum = 0,
		int maximum = -1,
		bool allowNegativeMoney = false,
		bool performTransaction = true)
	{
		// Callers cannot turn cancellation on, because `allowCancellation` is always false here.
		return InternalShow(data, price, isAdjustable, minimum, maximum, allowNegativeMoney, performTransaction, allowCancellation:false);
	}

	#endregion

	protected override void OnAmountChanged(int oldAmount, int newAmount)
	{
		base.OnAmountChanged(oldAmount, newAmount);
		
		int comteAmount = Minimum;
		// For example, Minimum 40 and amount 70 gives the Comte 40 and the player 30. The player
		// gave less, so the Comte is positive and the player negative.
		int playerAmount = newAmount - comteAmount;

		m_ComteAmountLabel.Ref()?.SetText("<size=65%><sprite=\"UIAtlas\" name=\"UIMoney\"></size>" + comteAmount);
		m_PlayerAmountLabel.Ref()?.SetText("<size=65%><sprite=\"UIAtlas\" name=\"UIMoney\"></size>" + playerAmount);

		// Equal shares leave both moods neutral.
		string comteMood = "neutral"; 
		string playerMood = "neutral";

		if (playerAmount > comteAmount)
		{
			comteMood = "negative";
			playerMood = "positive";
		}
		else if (playerAmount < comteAmount)
		{
			comteMood = "positive";
			playerMood = "negative";
		}

		// Sprites are looked up only when a mood actually changes, not on every amount step.
		if (m_ComteMood != comteMood || m_PlayerMood != playerMood)
		{
			m_ComteMood = comteMood;
			m_PlayerMood = playerMood;
			m_ComtePortrait.sprite = m_ComteTalker.GetPortrait(comteMood);
			m_PlayerPortrait.sprite = m_PlayerTalker.GetPortrait(playerMood);
		}
		
	}

	protected override void Finish()
	{
		// These values are written before base.Finish runs, unlike BettingUI, which calls the base
		// first.
		m_PlayerDonation.value = Amount - Minimum;
		// Adds the full amount, including the Comte's share, to the running total.
		m_TotalDonated.value += Amount;
		
		
		// This var is optional. The two vars above it are assumed to be assigned.
		if (m_PlayerContributionThisTime != null)
		{
			int comteAmount = Minimum;
			int playerAmount = Amount - comteAmount;
			m_PlayerContributionThisTime.value = playerAmount;
		}
		
		base.Finish();
	}
}
