/*
 * Shows a betting transaction on top of TransactionUI. Show records the starting amount and the
 * double-down option, then hands the rest to InternalShow and toggles the adjust or lock button
 * groups. Each amount change refreshes a half-amount label and punches the display. Finish stores
 * how far the bet moved from its starting amount.
 */
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Serialization;

public class BettingUI : TransactionUI
{
#pragma warning disable
	public static readonly Data Preset = new Data(
		"TRANSACTION_HOWMUCH",
		"TRANSACTION_BET",
		"TRANSACTION_LEAVE",
		"TRANSACTION_LEAVE");

	[Header("Components")]
	[SerializeField] private UIShowable m_DoubleDownShowable;
	[SerializeField] private PunchScaleOnTrigger m_PunchAnim;
	[SerializeField] private TMP_Text m_PreDoubleAmountLabel;
	
	[Space]
	[SerializeField] private GameObject m_ValueChangeButtons;
	[SerializeField] private GameObject m_LockButtons;

	[Header("Vars")]
	[SerializeField] private IntVar m_RoundCounterVar;
	[SerializeField] private IntVar m_BettingIncrease;

	private bool m_ShowDoubleDown;
	private int m_OriginalAmount;

	
	protected override void OnEnable()
	{
		base.OnEnable();
		
		// Double-down shows only when Show requested it and the round counter is above zero. A
		// missing counter gives a null int?, and `null > 0` is false.
		if (m_ShowDoubleDown && m_RoundCounterVar.Ref()?.value > 0)
		{
			m_DoubleDownShowable.Ref()?.Show(false, null);
		}
		else
		{
			m_DoubleDownShowable.Hide(true, null);
		}
	}

	#region Exposed Functions
	
	public BoolVar Show(
		Data data,
		int amount,
		bool isAdjustable = true,
		int minimum = 0,
		int maximum = -1,
		bool allowNegativeMoney = false,
		bool performTransaction = true,
		bool allowCancellation = true,
		bool showDoubleDown = true)
	{
		m_OriginalAmount = amount;
		// Set before InternalShow, so if showing the UI enables it, OnEnable reads this call's
		// flag.
		m_ShowDoubleDown = showDoubleDown;
		BoolVar returnValue = InternalShow(data, amount, isAdjustable, minimum, maximum, allowNegativeMoney, performTransaction, allowCancellation);
		// Runs after InternalShow because IsAdjustable reflects the state InternalShow sets.
		m_ValueChangeButtons.SetActive(IsAdjustable);
		m_LockButtons.Ref()?.SetActive(!IsAdjustable);
		return returnValue;
	}

	#endregion

	protected override void OnAmountChanged(int oldAmount, int newAmount)
	{
		base.OnAmountChanged(oldAmount, newAmount);
		// Integer division, so 25 shows 12.
		m_PreDoubleAmountLabel.Ref()?.SetText("<size=65%><sprite=\"UIAtlas\" name=\"UIMoney\"></size>" + newAmount / 2);

		// Punches only on a real change and never restarts a punch that is already running.
		if (oldAmount != newAmount && m_PunchAnim != null && !m_PunchAnim.IsAnimating)
		{
			m_PunchAnim.Punch();
		}
	}

	protected override void Finish()
	{
		base.Finish();
		if (m_BettingIncrease != null)
		{
			// Read after base.Finish. For example, starting at 50 and finishing at 80 stores 30,
			// and lowering the bet stores a negative value.
			m_BettingIncrease.value = Amount - m_OriginalAmount;
		}
	}
}
