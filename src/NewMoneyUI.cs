/*
 * Shows the player's money with an animated change indicator, driven by game events. On enable it
 * registers with each trigger event and sets the label. If a save snapshot is loading, that setup
 * waits until the load finishes. Each raised trigger compares the money value with the last shown
 * amount. It then either updates the label directly or runs a coroutine that shows the old amount,
 * the signed change and then the new amount. Both paths hold named waits on a shared sync event
 * and resolve them when done.
 */
using System.Collections;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Serialization;
using Save;

public class NewMoneyUI : MonoBehaviour, IGameEventListener
{
    #region FIELDS

    [SerializeField] private GameObject m_Container;
    [FormerlySerializedAs("money")]
    [SerializeField] private IntVar m_Money;
    [FormerlySerializedAs("amount")]
    [SerializeField] private TMP_Text m_AmountLabel;
    [FormerlySerializedAs("change")]
    [SerializeField] private TMP_Text m_ChangeLabel;
    [Header("Events")]
    [FormerlySerializedAs("moneyChangeComplete")]
    [SerializeField] private SyncEvent m_MoneyChangeCompleteEvent;
    [SerializeField] private GameEvent[] m_Triggers;

    // showables
    [Space]
    [SerializeField] private UIShowable m_ChangeShowable;

    // sync event messages
    private string m_SyncEventMessage;
    private string m_FanfareSyncEventMessage;

    /// <summary>
    /// The amount last shown. The change indicator displays the difference between the current
    /// money and this value.
    /// </summary>
    private int m_OldMoneyAmount;

    [Space]
    [SerializeField]
    private BoolRef m_displayAsInfinite;

    private const string MONEY_UI = "MoneyUI";
    private const string MONEY_UI_FANFARE = "MoneyUI Fanfare";

    #endregion
    ///########################################################################

    #region UNITY

    private void OnEnable()
    {
        SaveManager.Instance.OnSnapshotLoadComplete += Initialise;

        // set state
        foreach (GameEvent gameEvent in m_Triggers)
        {
            gameEvent.Ref()?.RegisterListener(this);
        }

        if (SaveManager.Instance.IsLoadingSnapshot) return;

        Initialise();
    }

    private void OnDisable()
    {
        SaveManager.Instance.OnSnapshotLoadComplete -= Initialise;

        // set state
        foreach (GameEvent gameEvent in m_Triggers)
        {
            gameEvent.Ref()?.UnregisterListener(this);
        }
    }

    public void OnEventRaised(GameEvent raisedEvent)
    {
        OnMoneyChanged();
    }

    #endregion
    ///########################################################################

    #region GETTERS

    private string SyncEventMessage
    {
        // Built once and cached. The object's name makes the message distinct for each instance of
        // this UI.
        get => m_SyncEventMessage ?? (m_SyncEventMessage = $"{MONEY_UI} {gameObject.name}");
    }

    private string FanfareSyncEventMessage
    {
        get => m_FanfareSyncEventMessage ?? (m_FanfareSyncEventMessage = $"{MONEY_UI_FANFARE} {gameObject.name}");
    }

    /// <summary>
    /// When the infinite flag is set, an icon replaces the number, and the coroutine also skips the
    /// change indicator.
    /// </summary>
    private string MoneyAmountToDisplay => m_displayAsInfinite.value ? "<sprite=\"UIAtlas2\" name=\"UIInfiniteIcon\">" : $"{m_Money.value}";

    #endregion
    ///########################################################################

    #region METHODS

    private void Initialise()
    {
        m_OldMoneyAmount = m_Money.value;

        m_AmountLabel.text = $"<size=65%><sprite=\"UIAtlas\" name=\"UIMoney\"></size>{MoneyAmountToDisplay}";
        m_ChangeLabel.Ref()?.SetText(string.Empty);
        m_ChangeShowable.Ref()?.Hide(true);
    }

    private void OnMoneyChanged()
    {
        // stall
        m_MoneyChangeCompleteEvent.WaitFor(SyncEventMessage);

        int moneyChange = m_Money.value - m_OldMoneyAmount;
        // A null container counts as active, so the animated path runs unless a container exists
        // and is inactive in the hierarchy.
        if (moneyChange != 0 && (m_Container.Ref()?.activeInHierarchy ?? true))
        {
            StartCoroutine(ShowChange_Coroutine(moneyChange));
        }
        else
        {
            m_AmountLabel.text = $"<size=65%><sprite=\"UIAtlas\" name=\"UIMoney\"></size>{MoneyAmountToDisplay}";
        }

        m_OldMoneyAmount = m_Money.value;

        // resolve
        m_MoneyChangeCompleteEvent.Resolve(SyncEventMessage);
    }

    private IEnumerator ShowChange_Coroutine(int changeAmount)
    {
        // Wait for the fanfare
        m_MoneyChangeCompleteEvent.WaitFor(FanfareSyncEventMessage);
        // StartCoroutine runs this method up to its first yield before it returns. So
        // m_OldMoneyAmount still holds the previous amount here, because OnMoneyChanged updates it
        // only afterwards.
        m_AmountLabel.text = $"{"<size=65%><sprite=\"UIAtlas\" name=\"UIMoney\"></size>"}{m_OldMoneyAmount}";
        // show change in money
        if (m_ChangeShowable != null && !m_displayAsInfinite.value)
        {
            m_ChangeShowable.Hide(true);
            // The format '+0;-#' writes gains with a plus and losses with a minus, so 15 shows as
            // '+15' and -8 as '-8'. Zero never reaches this line.
            m_ChangeLabel.Ref()?.SetText($"{changeAmount:+0;-#}");
            m_ChangeShowable.Ref()?.Show();
            yield return new WaitForSeconds(m_ChangeShowable.ShowDuration);
        }

        // update money in UI
        m_AmountLabel.text = $"<size=65%><sprite=\"UIAtlas\" name=\"UIMoney\"></size>{MoneyAmountToDisplay}";

        // small wait to show new money
        yield return new WaitForSeconds(1f);

        // hide the money changed UI
        if (m_ChangeShowable != null && !m_displayAsInfinite.value)
        {
            m_ChangeShowable.Hide(false);
            yield return new WaitForSeconds(m_ChangeShowable.HideDuration);
        }
        // stop waiting for fanfare
        m_MoneyChangeCompleteEvent.Resolve(FanfareSyncEventMessage);
    }

    #endregion
}
