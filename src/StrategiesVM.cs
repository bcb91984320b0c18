/*
 * Shows every strategy from StrategyManager as a card in a snapping horizontal scroll, and lets
 * the player browse them or open a details view for unlocked ones. The scroll's CurrentID is the
 * single current index, looked up in m_AllStrategies, and m_IsDetail selects browse or detail
 * mode. Navigation, buttons, card clicks, toggles and cancel all end in PrevStrategy,
 * NextStrategy, ShowDetails or HideDetails, followed by Sync. Sync recomputes every label, button,
 * indicator, prompt and panel from the index and mode alone. Locked strategies can be browsed but
 * show "?" and cannot be opened.
 */
using Fentafen.Audio;
using Fentafen.Localisation;
using System.Collections.Generic;
using System.Linq;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class StrategiesVM : MonoBehaviour
{
    [Header("Components")]
    [SerializeField]
    private UIShowable m_CardsPanel;
    [SerializeField]
    private UINavigable m_Navigable;
    [SerializeField]
    private UIClickable m_Submittable;
    [SerializeField]
    private UICancellable m_Cancellable;
    [SerializeField]
    private UISnapScroll m_Scroll;
    [SerializeField]
    private UIToggleGroup m_ToggleGroup;
    [SerializeField]
    private RectTransform m_Content;
    [SerializeField]
    private StrategyCardVM m_CardPrefab;

    [Space]
    [SerializeField]
    private LocalisedText m_NameText; // Outside of the card, so we can show transitions and stuff.

    [Space]
    [SerializeField]
    private UIShowable m_StrategyDescriptionPanel;
    [FormerlySerializedAs("m_StrategyNameText")]
    [SerializeField]
    private LocalisedText m_DetailsNameText;
    [FormerlySerializedAs("m_StrategyDescriptionText")]
    [SerializeField]
    private LocalisedText m_DetailsDescriptionText;
    [SerializeField]
    private StrategyCardVM m_DetailCard;

    [Space]
    [SerializeField]
    private GameObject m_IndicatorsContainer;
    [SerializeField]
    private GameObject m_PrevIndicator;
    [SerializeField]
    private GameObject m_NextIndicator;

    [SerializeField]
    private UIButton m_PrevButton;
    [SerializeField]
    private UIButton m_NextButton;
    [SerializeField]
    private UIButton m_DetailsButton;
    [SerializeField]
    private UIButton m_CloseButton;
    [SerializeField]
    private UIButton m_BackButton;

    [SerializeField]
    private UIInputPrompts m_ButtonPrompts;

    [Header("Sfx")]
    [SerializeField]
    private SoundEffect m_CardChangedSfx;
    [SerializeField]
    private SoundEffect m_ShowDetailsSfx;
    [SerializeField]
    private SoundEffect m_HideDetailsSfx;

    private const string TEXT_NAVIGATE = "BUTTON_NAVIGATE";
    private const string TEXT_DETAILS = "BUTTON_DETAILS";
    private const string TEXT_BACK = "BUTTON_BACK";

    private const InputUIManager.Buttons BUTTON_NAVIGATE = InputUIManager.Buttons.LStickH;
    private const InputUIManager.Buttons BUTTON_DETAILS = InputUIManager.Buttons.Submit;
    private const InputUIManager.Buttons BUTTON_BACK = InputUIManager.Buttons.Cancel;

    private readonly List<Strategy> m_AllStrategies = new List<Strategy>();
    private readonly List<StrategyCardVM> m_Cards = new List<StrategyCardVM>();

    private bool m_IsDetail;
    /// <summary>
    /// Unscaled time of the last frame in which the scroll was moving or being dragged; read by
    /// Update.
    /// </summary>
    private float m_LastMovingAt;

    protected void Start()
    {
        m_Scroll.ValueChanged += Scroll_ValueChanged;
        m_Navigable.LeftNavigated += Navigable_LeftNavigated;
        m_Navigable.RightNavigated += Navigable_RightNavigated;
        m_Submittable.Ref()?.Submitted.AddListener(Submittable_Submitted);
        m_Cancellable.Ref()?.Cancelled.AddListener(Cancellable_Cancelled);
        m_ToggleGroup.ValueChanged += ToggleGroup_ValueChanged;
        m_PrevButton.Ref()?.Clicked.AddListener(PrevButton_Clicked);
        m_NextButton.Ref()?.Clicked.AddListener(NextButton_Clicked);
        m_DetailsButton.Ref()?.Clicked.AddListener(DetailsButton_Clicked);
        m_BackButton.Ref()?.Clicked.AddListener(BackButton_Clicked);

        var strategyManager = StrategyManager.Instance;
        m_AllStrategies.Clear();
        m_AllStrategies.AddRange(strategyManager.AllStrategies.ToList());

        foreach (var strategy in m_AllStrategies)
        {
            if (strategy == null)
            {
                continue;
            }

            var card = Instantiate(m_CardPrefab, m_Content, false);
            card.name = $"StrategyCard: {strategy.id} {strategy.name}";
            card.Init(strategy);
            card.ToggleGroup = m_ToggleGroup;
            // Each foreach iteration has its own variable, so each listener passes its own card.
            card.Clickable.Ref()?.PointerClicked.AddListener(() => { Card_PointerClicked(card); });
            m_Cards.Add(card);
        }

        var firstCard = m_Cards.FirstOrDefault();
        if (firstCard != null)
        {
            firstCard.IsToggled = true;
            // The first card starts toggled and current; with no strategies nothing is selected.
            m_Scroll.CurrentID = 0;
        }

        if (m_Scroll != null)
        {
            LayoutHelper.UpdateLayout(m_Scroll.transform);
            // Layout is rebuilt first so that the normalized position 0, the left end, applies to
            // the final content size.
            m_Scroll.ScrollRect.horizontalNormalizedPosition = 0f;
        }

        m_ButtonPrompts.Register(BUTTON_NAVIGATE, TEXT_NAVIGATE, 0);
        m_ButtonPrompts.Register(BUTTON_DETAILS, TEXT_DETAILS, 1);
        m_ButtonPrompts.Register(BUTTON_BACK, TEXT_BACK, 2);

        Sync();
    }

    protected void OnEnable()
    {
        // Each enable reopens in browse mode. On the first enable this runs before Start, when no
        // strategies are loaded yet, and Start then syncs again.
        m_IsDetail = false;
        m_CardsPanel.Show(immediate: false);
        m_StrategyDescriptionPanel.Hide(immediate: false);
        Sync();
    }

    protected void Update()
    {
        if (m_Scroll != null)
        {
            if (m_Scroll.IsMoving || m_Scroll.IsDragging)
            {
                // Unscaled time keeps this working while a pause has Time.timeScale at 0.
                m_LastMovingAt = Time.unscaledTime;
            }

            var sinceMoving = Time.unscaledTime - m_LastMovingAt;
            // The arrows appear only after the scroll has been still for over 0.1 s: if it last
            // moved at 5.00, they show from just after 5.10.
            m_IndicatorsContainer.Ref()?.SetActive(sinceMoving > 0.1f);
        }
    }

    public int StrategyID
    {
        set
        {
            // Selects the card by strategy id. This setter does not call Sync itself.
            var strategy = m_AllStrategies.FirstOrDefault(s => s.id == value);
            var cardIndex = m_Cards.FindIndex(c => c.Strategy == strategy);
            if (cardIndex >= 0)
            {
                m_Scroll.CurrentID = cardIndex;
            }
        }
    }

    private bool CanDetail
    {
        get
        {
            var strategies = StrategyManager.Instance;
            var currentID = m_Scroll.CurrentID;
            // ElementAtOrDefault returns null for an index outside the list instead of throwing.
            var currentStrategy = m_AllStrategies.ElementAtOrDefault(currentID);
            return strategies.IsUnlocked(currentStrategy);
        }
    }

    private bool CanPrevStrategy
    {
        get
        {
            var currentID = m_Scroll.CurrentID;
            if (currentID <= 0)
            {
                return false;
            }

            // In detail mode only an unlocked strategy counts as a target, and FindLastIndex
            // searches from currentID - 1 back to 0. Example: at index 3, with 1 and 2 locked and
            // 0 unlocked, it finds 0; if 0 to 2 are all locked, Prev is disabled.
            if (m_IsDetail)
            {
                var strategies = StrategyManager.Instance;
                return m_AllStrategies.FindLastIndex(currentID - 1, s => strategies.IsUnlocked(s)) >= 0;
            }
            else
            {
                return true;
            }
        }
    }

    private bool CanNextStrategy
    {
        get
        {
            var currentID = m_Scroll.CurrentID;
            if (currentID >= m_AllStrategies.Count - 1)
            {
                return false;
            }

            // FindIndex searches forward from currentID + 1 to the end, skipping locked strategies
            // in the same way.
            if (m_IsDetail)
            {
                var strategies = StrategyManager.Instance;
                return m_AllStrategies.FindIndex(currentID + 1, s => strategies.IsUnlocked(s)) >= 0;
            }
            else
            {
                return true;
            }
        }
    }

    private void PrevStrategy()
    {
        if (m_Scroll.CurrentID > 0)
        {
            if (m_IsDetail)
            {
                var strategies = StrategyManager.Instance;
                // Jumps over locked strategies straight to the nearest unlocked one, matching
                // CanPrevStrategy.
                var unlockedCardID = m_AllStrategies.FindLastIndex(m_Scroll.CurrentID - 1, s => strategies.IsUnlocked(s));
                if (unlockedCardID >= 0)
                {
                    m_Scroll.CurrentID = unlockedCardID;
                }
            }
            else
            {
                // Browse mode steps one card at a time, locked cards included.
                m_Scroll.CurrentID = Mathf.Max(0, m_Scroll.CurrentID - 1);
            }

            Sync();
        }
    }

    private void NextStrategy()
    {
        if (m_Scroll.CurrentID < m_AllStrategies.Count - 1)
        {
            if (m_IsDetail)
            {
                var strategies = StrategyManager.Instance;
                var unlockedCardID = m_AllStrategies.FindIndex(m_Scroll.CurrentID + 1, s => strategies.IsUnlocked(s));
                if (unlockedCardID >= 0)
                {
                    m_Scroll.CurrentID = unlockedCardID;
                }
            }
            else
            {
                m_Scroll.CurrentID = Mathf.Min(m_Scroll.CurrentID + 1, m_AllStrategies.Count - 1);
            }

            Sync();
        }
    }

    private void ShowDetails()
    {
        // The guard keeps the sound from playing again when already in this mode. This only flips
        // the flag, so callers run Sync afterwards.
        if (!m_IsDetail)
        {
            m_IsDetail = true;
            m_ShowDetailsSfx.Ref()?.Play();
        }
    }

    private void HideDetails()
    {
        if (m_IsDetail)
        {
            m_IsDetail = false;
            m_HideDetailsSfx.Ref()?.Play();
        }
    }

    private void Card_PointerClicked(StrategyCardVM card)
    {
        // Clicking a locked card does nothing.
        if (card != null && StrategyManager.Instance.IsUnlocked(card.Strategy))
        {
            ShowDetails();
            Sync();
        }
    }

    private void Scroll_ValueChanged(UISnapScroll scroll, int cardID)
    {
        // Keeps the toggle group in step with the scroll position and plays the card-change sound.
        var card = m_Cards.ElementAtOrDefault(cardID);
        if (card != null)
        {
            card.IsToggled = true;
            m_CardChangedSfx.Ref()?.Play();
        }
    }

    private void Navigable_LeftNavigated(UINavigable.NavigationResult result)
    {
        PrevStrategy();
    }

    private void Navigable_RightNavigated(UINavigable.NavigationResult result)
    {
        NextStrategy();
    }

    private void Submittable_Submitted()
    {
        if (CanDetail)
        {
            ShowDetails();
            Sync();
        }
    }

    private void Cancellable_Cancelled()
    {
        // Cancel first leaves detail mode; only in browse mode does it leave the screen.
        if (m_IsDetail)
        {
            HideDetails();
            Sync();
        }
        else
        {
            UIScreenManager.Instance.GoBack();
        }
    }

    private void ToggleGroup_ValueChanged(UIToggleGroup group, UIToggleable toggle)
    {
        // The toggle is matched to a card by its GameObject to get the index.
        var cardID = m_Cards.FindIndex(c => c.gameObject == toggle.gameObject);
        if (cardID >= 0)
        {
            m_Scroll.CurrentID = cardID;
            Sync();
        }
    }

    private void PrevButton_Clicked()
    {
        PrevStrategy();
    }

    private void NextButton_Clicked()
    {
        NextStrategy();
    }

    private void DetailsButton_Clicked()
    {
        if (CanDetail)
        {
            ShowDetails();
            Sync();
        }
    }

    private void BackButton_Clicked()
    {
        // Unlike cancel, the back button never leaves the screen.
        if (m_IsDetail)
        {
            HideDetails();
            Sync();
        }
    }

    private void Sync()
    {
        var strategies = StrategyManager.Instance;
        var currentID = m_Scroll.CurrentID;
        var currentStrategy = m_AllStrategies.ElementAtOrDefault(currentID);
        var isUnlocked = strategies.IsUnlocked(currentStrategy);

        // A locked strategy shows "?" as its name, and its detail texts are cleared.
        m_NameText.Ref()?.SetText(isUnlocked ? currentStrategy.Ref()?.strategyName : "?");

        if (isUnlocked)
        {
            m_DetailsNameText.Ref()?.SetText(currentStrategy.Ref()?.strategyName);
            m_DetailsDescriptionText.Ref()?.SetText(currentStrategy.Ref()?.description);
        }
        else
        {
            m_DetailsNameText.Ref()?.SetText(null);
            m_DetailsDescriptionText.Ref()?.SetText(null);
        }

        if (m_DetailCard != null)
        {
            // The detail card is initialised again even when the index has no strategy.
            m_DetailCard.Init(currentStrategy);
        }

        // These read m_IsDetail, so the mode must already be set, as ShowDetails and HideDetails
        // do before each Sync.
        var prevStrategyExists = CanPrevStrategy;
        var nextStrategyExists = CanNextStrategy;

        // Prev and next buttons exist only in detail mode. The details button and its prompt
        // appear only in browse mode on an unlocked strategy.
        m_DetailsButton.Ref()?.gameObject.SetActive(!m_IsDetail && isUnlocked);
        m_PrevButton.Ref()?.gameObject.SetActive(m_IsDetail);
        m_NextButton.Ref()?.gameObject.SetActive(m_IsDetail);
        m_PrevButton.Ref()?.SetInteractable(prevStrategyExists);
        m_NextButton.Ref()?.SetInteractable(nextStrategyExists);
        m_PrevIndicator.Ref()?.gameObject.SetActive(prevStrategyExists);
        m_NextIndicator.Ref()?.gameObject.SetActive(nextStrategyExists);

        m_ButtonPrompts.SetVisible(BUTTON_NAVIGATE, m_IsDetail);
        m_ButtonPrompts.SetVisible(BUTTON_DETAILS, !m_IsDetail && isUnlocked);
        m_CloseButton.Ref()?.gameObject.SetActive(!m_IsDetail);
        m_BackButton.Ref()?.gameObject.SetActive(m_IsDetail);

        // The cards panel and the description panel are always in opposite states.
        m_CardsPanel.SetShown(!m_IsDetail);
        m_StrategyDescriptionPanel.SetShown(m_IsDetail);
    }
}
