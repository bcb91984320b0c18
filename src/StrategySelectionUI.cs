/*
 * Drives the strategy choice screen. A BoolVar shows and hides it, clicking a card passes the
 * StrategyVar at the same index to StrategyManager, and the component remembers which card was
 * last toggled on. Sync runs at Start, on every show change and on every pause change. It makes
 * the canvas interactable only while the screen is shown and the game is not paused, and in that
 * state it puts the selection back on the remembered card.
 */
using System.Linq;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class StrategySelectionUI : MonoBehaviour, IGameEventListener
{
    [SerializeField]
    private BoolVar m_ShowUIVar;

    [SerializeField]
    private UIToggle[] m_Cards;

    [SerializeField]
    private StrategyVar[] m_StrategyVars;

    [SerializeField]
    private UIShowable m_Showable;

    [SerializeField]
    private CanvasGroup m_CanvasGroup;

    private bool m_IsShown;

    private GameObject m_LastSelected;

    protected void Awake()
    {
        // Registered in Awake and removed in OnDestroy, so show events are still received while
        // the component is disabled.
        this.m_ShowUIVar.Ref()?.RegisterListener(this);

        // initialise cards
        foreach (var card in this.m_Cards)
        {
            if (card != null)
            {
                card.ToggledChanged.AddListener(this.Card_ToggledChanged);
                // If several cards start toggled, the last one in array order is remembered; if
                // none are, the first card is used.
                if (card.Toggleable.Ref()?.IsToggled ?? false)
                {
                    this.m_LastSelected = card.gameObject;
                }
            }
        }

        if (this.m_LastSelected == null)
        {
            this.m_LastSelected = this.m_Cards.ElementAtOrDefault(0).Ref()?.gameObject;
        }
    }

    protected void Start()
    {
        PauseManager pauseManager = PauseManager.Instance;
        if (pauseManager != null)
        {
            pauseManager.IsPausedChanged += this.PauseManager_IsPausedChanged;
        }

        // setup button performed handler
        for (int i = 0; i < this.m_Cards.Length; i++)
        {
            var card = this.m_Cards[i];
            if (card != null)
            {
                // A for loop shares one i across all iterations, so each closure needs its own
                // copy to report the right card.
                int buttonID = i;
                card.Clicked?.AddListener(() => this.Card_Clicked(buttonID));
            }
        }

        this.Sync();
    }

    protected void OnDestroy()
    {
        PauseManager pauseManager = PauseManager.Instance;
        if (pauseManager != null)
        {
            pauseManager.IsPausedChanged -= this.PauseManager_IsPausedChanged;
        }

        this.m_ShowUIVar.Ref()?.UnregisterListener(this);
    }
    
    public void OnEventRaised(GameEvent raisedEvent)
    {
        // Only the show variable is handled; other events raised to this listener are ignored.
        if (this.m_ShowUIVar != null && raisedEvent == this.m_ShowUIVar)
        {
            this.m_IsShown = this.m_ShowUIVar.value;
            this.m_Showable.Ref()?.SetShown(this.m_IsShown);
            this.Sync();
        }
    }

    private void PauseManager_IsPausedChanged(bool isPaused, string pauseID)
    {
        this.Sync();
    }

    private void Card_ToggledChanged(UIToggleable card, bool isToggled)
    {
        if (isToggled)
        {
            this.m_LastSelected = card.gameObject;
        }
    }


    private void Card_Clicked(int buttonID)
    {
        // set strategy to selected option
        StrategyVar strategyVar = this.m_StrategyVars.ElementAtOrDefault(buttonID);
        StrategyManager.Instance.ChosenStrategyOption(strategyVar);
    }

    private void Sync()
    {
        bool isPaused = PauseManager.Instance.Ref()?.IsPaused ?? false;

        // interactability
        if (this.m_CanvasGroup != null)
        {
            this.m_CanvasGroup.interactable = !isPaused && this.m_IsShown;
        }

        // selection
        if (!isPaused && this.m_IsShown && SelectionHelper.GetSelected() != this.m_LastSelected)
        {
            SelectionHelper.SetSelected(this.m_LastSelected);
        }
    }
}
