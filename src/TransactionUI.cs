/*
 * Drives a dialog where the player picks and confirms an amount of money. A subclass calls
 * InternalShow with texts, a start price and limits; it activates the object and returns the
 * BoolVar that Finish later sets to the outcome. The increase and decrease buttons, or the
 * ChangeValue input, start a coroutine that steps the amount by 10 at once and keeps stepping at
 * delays taken from an animation curve. UpdateTransactionUI clamps the amount and refreshes every
 * widget, and confirming deducts the amount from money when affordable.
 */
using System;
using System.Collections;
using System.Collections.Generic; 
using JetBrains.Annotations;
using Fentafen.Audio;
using DG.Tweening;
using Fentafen.Localisation;
using UnityEngine;
using TMPro;
using UI;

#pragma warning disable 0649
public class TransactionUI : MonoBehaviour, IGameEventListener
{
    [System.Serializable]
    public class Data
    {
        /// <summary>
        /// The confirm label shows affordableText or unaffordableText by IsAffordable; a blank
        /// title hides the title banner.
        /// </summary>
        public string unaffordableText, affordableText, title, cancelText;

        public Data(string title, string affordableText, string unaffordableText, string cancelText) {
            this.title = title;
            this.affordableText = affordableText;
            this.unaffordableText = unaffordableText;
            this.cancelText = cancelText;
        }
    }

    /// <summary>
    /// Step size per press and per repeat; decreasing uses its negative.
    /// </summary>
    private const int AMOUNT_PER_REPEAT = 10;

    /// <summary>
    /// Key under which this dialog holds the money-change sync event open while enabled.
    /// </summary>
    private const string MONEY_CHANGE_MESSAGE = "TransactionUI";

    [Header("Sync Events")]
    [SerializeField] private SyncEvent m_MoneyChangeComplete;

    [Header("Components")]
    [SerializeField] private LocalisedText m_Title;
    [SerializeField] private GameObject m_TitleBanner;

    [SerializeField] private GameObject m_InsufficientFundsBanner;

    [SerializeField] private TMP_Text m_AmountLabel;
    [Space]
    [SerializeField] private UIButton m_DecreaseButton;
    [SerializeField] private UIButton m_IncreaseButton;
    [Space]
    [SerializeField] private UIButton m_ConfirmButton;
    [SerializeField] private LocalisedText m_ConfirmLabel;
    [Space]
    [SerializeField] private UIButton m_CancelButton;
    [SerializeField] private LocalisedText m_CancelLabel;

    [Header("Vars")] 
    [SerializeField] private BoolVar m_TransactionResultVar;
    [SerializeField] private IntVar m_TransactionAmountVar;
    [SerializeField] private IntVar m_MoneyVar;
    [SerializeField] private IntVar m_SpentVar;

    [Header("Sound Effects")]
    [SerializeField] private SoundEffect m_IncreaseSfx;
    [SerializeField] private SoundEffect m_DecreaseSfx;
    [SerializeField] private SoundEffect m_ConfirmSfx;
    [SerializeField] private SoundEffect m_CancelSfx;
    
    [Header("Settings")] 
    [SerializeField] private AnimationCurve m_RepeatDelayCurve;
    
    [Header("Debug")]
    [SerializeField] private BoolVar m_DebugAutoWinVar;
    [SerializeField] private BoolVar m_DebugAutoLoseVar;

    /// <summary>
    /// Raising any of these makes OnEventRaised re-run UpdateTransactionUI with the current amount.
    /// </summary>
    [SerializeField] private GameEvent[] m_RefreshTriggers;

    private Data m_Data;
    private bool m_IsAdjustable;
    private int m_Minimum;
    private int m_Maximum;
    private bool m_AllowNegativeMoney;
    private bool m_AllowCancellation;
    private bool m_TransactionResult;

    /// <summary>
    /// Null means no repeater runs in that direction; the ChangeValue input checks this so holding
    /// it does not start a second coroutine.
    /// </summary>
    private Coroutine m_IncreaseRepeaterCoroutine = null;
    private Coroutine m_DecreaseRepeaterCoroutine = null;
    /// <summary>
    /// When false, confirming still reports affordability but leaves the money and spent vars
    /// unchanged.
    /// </summary>
    private bool m_PerformTransaction;

    protected bool IsAdjustable => m_IsAdjustable;

    /// <summary>
    /// True when the amount does not exceed the money or negative money is allowed; for example
    /// amount 30 with money 25 is unaffordable unless allowed.
    /// </summary>
    protected bool IsAffordable =>
        m_TransactionAmountVar <= m_MoneyVar
        || m_AllowNegativeMoney;

    /// <summary>
    /// A negative maximum means no upper limit; InternalShow defaults it to -1.
    /// </summary>
    protected bool ValidMaximum =>
        m_Maximum >= 0;

    protected int Minimum =>
        m_Minimum;

    protected int Amount =>
        m_TransactionAmountVar;

    /// <summary>
    /// Button listeners are added once here and removed in OnDestroy, while input handlers follow
    /// enable and disable.
    /// </summary>
    private void Start() {
        m_IncreaseButton.Ref()?.IsPressedChanged.AddListener(IncreaseButton_PressedChanged);
        m_DecreaseButton.Ref()?.IsPressedChanged.AddListener(DecreaseButton_PressedChanged);
        m_ConfirmButton.Ref()?.Clicked.AddListener(ConfirmButton_Clicked);
        m_CancelButton.Ref()?.Clicked.AddListener(CancelButton_Clicked);

    }

    /// <summary>
    /// Holds the money-change event open, registers the Transaction action map and its handlers,
    /// and listens to the refresh triggers; OnDisable undoes each of these steps.
    /// </summary>
    protected virtual void OnEnable() {
        m_MoneyChangeComplete.WaitFor(MONEY_CHANGE_MESSAGE, false);

        var inputManager = InputManager.Instance;
        var input = inputManager.MiscInputActions;

        inputManager.RegisterActionMap(input.Transaction.Get());

        input.Transaction.Accept.performed += Input_AcceptPerformed;
        input.Transaction.Cancel.performed += Input_CancelPerformed;
        input.Transaction.ChangeValue.performed += Input_ChangeValuePerformed;

        input.Transaction.AutoWin.performed += Input_AutoWinPerformed;
        input.Transaction.AutoLose.performed += Input_AutoLosePerformed;

        foreach (var refreshTrigger in m_RefreshTriggers) {
            refreshTrigger.RegisterListener(this);
        }
    }

    private void OnDisable() {
        // Finish deactivates the object, so this resolve is what releases the money-change wait
        // after each transaction.
        m_MoneyChangeComplete.Resolve(MONEY_CHANGE_MESSAGE);

        var inputManager = InputManager.Instance;
        var input = inputManager.MiscInputActions;

        inputManager.UnregisterActionMap(input.Transaction.Get());

        input.Transaction.Accept.performed -= Input_AcceptPerformed;
        input.Transaction.Cancel.performed -= Input_CancelPerformed;
        input.Transaction.ChangeValue.performed -= Input_ChangeValuePerformed;

        input.Transaction.AutoWin.performed -= Input_AutoWinPerformed;
        input.Transaction.AutoLose.performed -= Input_AutoLosePerformed;

        foreach (var refreshTrigger in m_RefreshTriggers) {
            refreshTrigger.UnregisterListener(this, false);
        }
    }

    private void OnDestroy() {
        m_IncreaseButton.Ref()?.IsPressedChanged?.RemoveListener(IncreaseButton_PressedChanged);
        m_DecreaseButton.Ref()?.IsPressedChanged?.RemoveListener(DecreaseButton_PressedChanged);
        m_ConfirmButton.Ref()?.Clicked.RemoveListener(ConfirmButton_Clicked);
        m_CancelButton.Ref()?.Clicked.RemoveListener(CancelButton_Clicked);
    }

    private void IncreaseButton_PressedChanged(UIPointable pointable, bool isPressed) {
        if (isPressed) {
            IncreasePressed();
			}
		else {
            IncreaseReleased();
			}
		}

    private void DecreaseButton_PressedChanged(UIPointable pointable, bool isPressed) {
        if (isPressed) {
            DecreasePressed();
			}
		else {
            DecreaseReleased();
			}
		}

    private void ConfirmButton_Clicked() {
        CompleteTransaction();
		}

    private void CancelButton_Clicked() {
        CancelTransaction();
	}

    private void Input_AcceptPerformed(UnityEngine.InputSystem.InputAction.CallbackContext ctx) {
        // Keyboard or gamepad accept goes through the confirm button's clickable instead of
        // calling CompleteTransaction directly.
        m_ConfirmButton.Clickable.Click(isSubmit: true);
    }

    private void Input_CancelPerformed(UnityEngine.InputSystem.InputAction.CallbackContext ctx) {
        m_CancelButton.Clickable.Click(isSubmit: true);
    }

    /// <summary>
    /// Axis values within ±0.5 stop every coroutine on this behaviour and clear both handles;
    /// beyond that, a repeater in the pushed direction starts only if none already runs.
    /// </summary>
    private void Input_ChangeValuePerformed(UnityEngine.InputSystem.InputAction.CallbackContext ctx) {
        if (m_IsAdjustable) {
            var value = ctx.ReadValue<float>();

            if (Mathf.Abs(value) < 0.5f) {
                StopAllCoroutines();
                m_IncreaseRepeaterCoroutine = null;
                m_DecreaseRepeaterCoroutine = null;
            }
            else if (value > 0f && m_IncreaseRepeaterCoroutine == null) {
                IncreasePressed();
            }
			else if (value < 0f && m_DecreaseRepeaterCoroutine == null) {
                DecreasePressed();
			}
		}
	}

	private void Input_AutoWinPerformed(UnityEngine.InputSystem.InputAction.CallbackContext obj) {
		if (!gameObject.activeSelf) {
            return;
		}

        // Toggles auto-win and clears auto-lose, so the two debug flags are never both set by
        // these handlers.
        m_DebugAutoWinVar.value = !m_DebugAutoWinVar.value;
        m_DebugAutoLoseVar.value = false;

        DebugDisplayStrategyHandling();
	}

    private void Input_AutoLosePerformed(UnityEngine.InputSystem.InputAction.CallbackContext obj) {
        if (!gameObject.activeSelf) {
            return;
		}

        m_DebugAutoLoseVar.value = !m_DebugAutoLoseVar.value;
        m_DebugAutoWinVar.value = false;

        DebugDisplayStrategyHandling();
	}

    private void DebugDisplayStrategyHandling(bool ignoreNormal = false) {
    }

    [UsedImplicitly]
    public void IncreasePressed() {
        // Starts stepping up by 10; IncreaseReleased stops it through the stored handle.
        m_IncreaseRepeaterCoroutine = StartCoroutine(RepeatButton_Coroutine(m_IncreaseButton, AMOUNT_PER_REPEAT));
    }

    [UsedImplicitly]
    public void IncreaseReleased() {
        if (m_IncreaseRepeaterCoroutine != null)
        {
            StopCoroutine(m_IncreaseRepeaterCoroutine);
            m_IncreaseRepeaterCoroutine = null;
        }
    }

    [UsedImplicitly]
    public void DecreasePressed() {
        m_DecreaseRepeaterCoroutine = StartCoroutine(RepeatButton_Coroutine(m_DecreaseButton, -AMOUNT_PER_REPEAT));
    }

    [UsedImplicitly]
    public void DecreaseReleased() {
        if (m_DecreaseRepeaterCoroutine != null) {
            StopCoroutine(m_DecreaseRepeaterCoroutine);
            m_DecreaseRepeaterCoroutine = null;
        }
    }

    public void CompleteTransaction()
    {
        // Stops any running repeater so the amount cannot change after the result is taken.
        StopAllCoroutines();

        // For example, money 100 and amount 40 give a true result, spent 40 and money 60.
        m_TransactionResult = IsAffordable;
        if (IsAffordable && m_PerformTransaction) {
            m_SpentVar.value = m_TransactionAmountVar;
            m_MoneyVar.value -= m_TransactionAmountVar;
        }
        
        m_ConfirmSfx.Ref()?.Play();

        Finish();
    }

    public void CancelTransaction()
    {
        // When cancelling is not allowed the request is ignored and confirming is the only way to
        // close.
        if (!m_AllowCancellation) {
            return;
        }

        m_CancelSfx.Ref()?.Play();

        m_TransactionResult = false;
        

        Finish();
    }

    /// <summary>
    /// The first step applies at once; after that, each time Time.time passes the next deadline
    /// repeatCount goes up and the deadline moves on by the curve value at that count. With amount
    /// 50, step 10 and a curve of 0.5 at 0 and 0.1 after, the amount shows 60 at once, 70 after 0.5
    /// s and 80 after 0.6 s.
    /// </summary>
    private IEnumerator RepeatButton_Coroutine(UIButton button, int amountPerRepeat)
    {
        // Play sfx only if button can be interacted with
        if (button.IsInteractable)
        {
            if (amountPerRepeat > 0) {
                m_IncreaseSfx.Ref()?.Play();
            }
            else {
                m_DecreaseSfx.Ref()?.Play();
            }
        }

        // Immediate increase.
        var priceBefore = m_TransactionAmountVar + amountPerRepeat;
        UpdateTransactionUI(priceBefore);

        var repeatCount = 0;
        var nextRepeatTime = Time.time + m_RepeatDelayCurve.Evaluate(repeatCount);

        // Repeated increases.
        while (button.IsInteractable)
        {
            if (Time.time > nextRepeatTime)
            {
                // Catches up over several deadlines in one long frame, so the amount follows
                // elapsed time rather than frame count while the sound plays once per frame.
                while (Time.time > nextRepeatTime)
                {
                    ++repeatCount;
                    nextRepeatTime += m_RepeatDelayCurve.Evaluate(repeatCount);
                }
                
                if (amountPerRepeat > 0) {
                    m_IncreaseSfx.Ref()?.Play();
                }
                else {
                    m_DecreaseSfx.Ref()?.Play();
                }

                UpdateTransactionUI(priceBefore + repeatCount * amountPerRepeat);
            }

            yield return null;
        }
    }

    private void UpdateTransactionUI(int newPrice)
    {
        var oldAmount = m_TransactionAmountVar.value;
        // With a valid maximum the amount is clamped into [min, max], otherwise only the floor
        // applies; for example min 0, max -1 and a new price of -10 give 0.
        m_TransactionAmountVar.value = ValidMaximum
            ? Mathf.Clamp(newPrice, m_Minimum, m_Maximum)
            : Mathf.Max(newPrice, m_Minimum);

        m_IncreaseButton.SetInteractable(
            m_IsAdjustable 
            && (m_AllowNegativeMoney || !ValidMaximum || m_TransactionAmountVar < m_Maximum));
        m_DecreaseButton.SetInteractable(m_IsAdjustable && m_TransactionAmountVar > m_Minimum);

        m_ConfirmLabel.SetText(IsAffordable
            ? m_Data.affordableText
            : m_Data.unaffordableText);

        // Confirm stays clickable even when unaffordable; confirming then yields a false result.
        m_ConfirmButton.Ref()?.SetInteractable(true);

        // The cancel button shows only when the amount is affordable and cancelling is allowed.
        m_CancelButton.Ref()?.gameObject.SetActive(IsAffordable && m_AllowCancellation);

        // Prefixes the amount with a money sprite tag at 65% size.
        m_AmountLabel.text = "<size=65%><sprite=\"UIAtlas\" name=\"UIMoney\"></size>" + m_TransactionAmountVar.value;

        // Called on every refresh, even when the amount did not change.
        OnAmountChanged(oldAmount, m_TransactionAmountVar.value);

        var isTitleValid = !string.IsNullOrWhiteSpace(m_Data.title);
        m_TitleBanner.Ref()?.gameObject.SetActive(IsAffordable && IsAdjustable && isTitleValid);
        m_InsufficientFundsBanner.Ref()?.gameObject.SetActive(!IsAffordable);
    }

    /// <summary>
    /// Sets up one showing and returns the result BoolVar for the caller to read once Finish writes
    /// it. Setting Time.timeScale to 1 keeps the Time.time-based repeat timing running.
    /// </summary>
    protected BoolVar InternalShow(Data data, int price, bool isAdjustable = true,
        int minimum = 0,
        int maximum = -1,
        bool allowNegativeMoney = false 
        ,bool performTransaction = true
        , bool allowCancellation = true)
    {
        Time.timeScale = 1;
        m_Data = data;
        m_IsAdjustable = isAdjustable;
        m_Minimum = minimum;
        m_Maximum = maximum;

        // A maximum below the minimum is raised to it; for example max 5 and min 10 become max 10,
        // fixing the amount at 10.
        if (m_Maximum >= 0 && m_Maximum < m_Minimum)
        {
            Debug.LogWarning("Transaction UI shown with maximum < minimum! To keep game playing, maximum being raised to minimum.");
            m_Maximum = m_Minimum;
        }

        m_AllowNegativeMoney = allowNegativeMoney;

        m_PerformTransaction = performTransaction;
        m_AllowCancellation = allowCancellation;

        DebugDisplayStrategyHandling(ignoreNormal: true);

        // Activating runs OnEnable here, so input and sync-event registration happen before the
        // widgets are filled in.
        gameObject.SetActive(true);
        
        m_CancelLabel.Ref()?.SetText(data.cancelText);
        
        m_Title.Ref()?.gameObject.SetActive(m_IsAdjustable);
        m_Title.Ref()?.SetText(data.title);

        // The start price passes through the same clamp as every later change.
        UpdateTransactionUI(price);

        return m_TransactionResultVar;
    }

    protected virtual void OnAmountChanged(int oldAmount, int newAmount) {  }
    
    /// <summary>
    /// The result is written before deactivating, so it is already set when OnDisable resolves the
    /// money-change event.
    /// </summary>
    protected virtual void Finish()
    {
        m_TransactionResultVar.value = m_TransactionResult;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Refreshes with the current amount, re-checking affordability and the limits.
    /// </summary>
    public void OnEventRaised(GameEvent raisedEvent) {
        UpdateTransactionUI(m_TransactionAmountVar.value);
    }
}
