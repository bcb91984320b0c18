using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HandStackUIController : MonoBehaviour
{
    [System.Flags]
    public enum FocusType
    {
        None = 0,
        Tint = 1,
        Flag = 2,
    }
    
    [Header("References")]
    [SerializeField] private GameObject playerPrefab;
    [SerializeField] private SOSpriteDeck miniSprites;
    [SerializeField] private TableDataRef table;
    [SerializeField] private Transform displayParent;
    [SerializeField] private HorizontalLayoutGroup layoutGroup;
    [SerializeField] private CardVar m_limboCard;
    
    [Header("Talkers")]
    [SerializeField] private TalkerRef m_playerTalker;
    [SerializeField] private TalkerRef m_partnerTalker;
    [SerializeField] private TalkerRef m_opponentTalker;
    [SerializeField] private TalkerRef m_customFocusTalker;
    [SerializeField] private Color focussedTalkerColour;
    
    [Header("Feedback Sprites")]
    [SerializeField] private Sprite feedbackTick;
    [SerializeField] private Sprite feedbackCross;
    [SerializeField] private Sprite feedbackLockCorrect;
    [SerializeField] private Sprite feedbackLockIncorrect;
    [SerializeField] private Color feedbackColourCorrect = Color.green;
    [SerializeField] private Color feedbackColourIncorrect = Color.red;

    [Header("Settings")] 
    [SerializeField] private BoolRef ignoreGroupingAndPortraits;
    
    #region Public Accessors
    public static HandStackUIController Instance => m_instance;

    private int PlayerCount => m_table.seats.Length;

    private int StackDepth => m_stack.StackDepth;

    private bool DisableGrouping
    {
        get => m_disableGrouping || ignoreGroupingAndPortraits;
        set => m_disableGrouping = value;
    }
    
    public ConstraintDisplayMode ConstraintDisplayMode
    {
        set => m_constraintDisplayMode = value;
    }
    #endregion
    
    private readonly List<HandStackUIPlayer> m_playerUIs = new List<HandStackUIPlayer>();
    private readonly Cards m_refreshCards = new Cards();
    private readonly List<int> m_focussedSlots = new List<int>();
    private static readonly List<Talker> FocussedTalkers = new List<Talker>();
    
    private static HandStackUIController m_instance;
    private TableData m_table;
    private StackConstraints m_stack;
    private bool m_disableGrouping;
    private ConstraintDisplayMode m_constraintDisplayMode;
    private bool m_limboVersion;
    private Coroutine m_delayedShowConstraintsCoroutine;
    private bool m_shouldAnimateConstraints;
    private bool m_focusSatisfyingSlots;

    private void OnEnable() => m_instance = this;

    private (int playerIndex, int cardIndex) GetIndices(int stackPosition)
    {
        // Without grouping each stack position has its own one-card display, so the card index is
        // always 0.
        if (DisableGrouping)
            return (stackPosition, 0);
        // Cards are dealt round the seats: with 4 seats, stack position 6 goes to player 2 as that
        // player's card 1.
        return (stackPosition % PlayerCount, stackPosition / PlayerCount);
    }

    private void OnDisable()
    {
        // if our UI changes we want to animate the next time we Initialise
        m_shouldAnimateConstraints = true;
    }

    public void Initialise(StackConstraints stack,
        bool disableGrouping = false,
        ConstraintDisplayMode constraintDisplayMode = ConstraintDisplayMode.Normal,
        bool limboVersion = false,
        FocussedPlayer targetFocus = FocussedPlayer.None,
        FocusType focusType = FocusType.Tint,
        bool clearFocussedSlots = true,
        bool skipConstraintAnimation = false)
    {
        // ignore if not active (too early)
        if (!isActiveAndEnabled)
            return;
        
        if (m_delayedShowConstraintsCoroutine != null)
        {
            // stop any animation we were running in case we're changing the display
            StopCoroutine(m_delayedShowConstraintsCoroutine);
            m_delayedShowConstraintsCoroutine = null;
        }

        // assume changes so we always animate afterwards
        m_shouldAnimateConstraints = true;
        
        if (clearFocussedSlots)
            ClearFocussedSlots();
        
        // clear toggle
        m_focusSatisfyingSlots = false;
        
        // initialise settings
        DisableGrouping = disableGrouping;
        m_constraintDisplayMode = constraintDisplayMode;
        m_limboVersion = limboVersion;
        
        // check we have a valid table unless explicitly ignoring all grouping UI
        if (!DisableGrouping && table.value == null)
            return;
        
        // check we have a valid stack
        if (stack == null)
            return;
        
        // store table used in other methods
        m_table = table.value;
        
        // store reference to the factors used to show the UI
        m_stack = stack;

        // Focused Talkers...
        FocussedTalkers.Clear();
        
        // - the opponent
        if ((targetFocus & FocussedPlayer.Opponent) != 0)
            FocussedTalkers.Add(m_opponentTalker);
        
        // - the partner
        if ((targetFocus & FocussedPlayer.Partner) != 0)
            FocussedTalkers.Add(m_partnerTalker);
        
        // - the player
        if ((targetFocus & FocussedPlayer.Player) != 0)
            FocussedTalkers.Add(m_playerTalker);

        // an extra focus reference as controlled by the stack
        if ((targetFocus & FocussedPlayer.Custom) != 0)
            FocussedTalkers.Add(m_customFocusTalker);
        
        
        // clear constraints display
        ClearDisplay();

        // Grouping off: one display per stack position, each holding a single enlarged card.
        if (DisableGrouping)
        {
            // create the indicators for each card a talker has (no talker details!)
            for (int i = 0; i < StackDepth; i++)
            {
                var newUIPlayer = Instantiate(playerPrefab, displayParent).GetComponent<HandStackUIPlayer>();
                m_playerUIs.Add(newUIPlayer);
                newUIPlayer.SetupDisplayWithoutPortrait(1);
            }
        }
        else
        {
            // determine the portion of the stack each player is responsible for
            var portion = (StackDepth + PlayerCount - 1) / PlayerCount;
            
            // for each player in the Table...
            foreach (var seat in m_table.seats)
            {
                // check if their representation is the focus
                var isFocus = FocussedTalkers.Contains(seat.talker);

                var newUIPlayer = Instantiate(playerPrefab, displayParent).GetComponent<HandStackUIPlayer>();
                m_playerUIs.Add(newUIPlayer);
                var spriteToUse = seat.talker.GetPortrait("neutral", true);
                Color borderTint = (focusType & FocusType.Tint) != 0 && isFocus ? focussedTalkerColour : Color.white;
                
                newUIPlayer.SetupDisplay(spriteToUse, borderTint, portion);
            }
        }
        
        // Forces layout now so card positions read straight after this call are already correct.
        LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform) layoutGroup.transform);
        
        ShowConstraints(!skipConstraintAnimation);
    }

    public void ClearDisplay()
    {
        // remove any displayed UI elements
        foreach (var playerUI in m_playerUIs)
        {
            Destroy(playerUI.gameObject);
        }
        m_playerUIs.Clear();
    }

    private void ShowConstraints(bool animated)
    {
        // allow option to disable animation in case of frequent updates
        if (!isActiveAndEnabled)
            return;
        
        // A non-animated show also clears the pending animation so the next Refresh-free show does
        // not animate either.
        if (!animated)
            m_shouldAnimateConstraints = false;
        
        // set the card back precisely as dictated by the method of ordering
        var delayed = new List<(int, int, Sprite, bool)>();
        
        int focusCounter = 0;
        
        for (int i = 0; i < StackDepth; i++)
        {
            // get the stack location in terms of player and position in their UI display
            var (playerIndex, cardIndex) = GetIndices(i);
            
            // get the constraint to display
            CardConstraint constraint = m_stack.GetConstraint(i);
            
            // the sprite to use is based on the constraint for that card index
            var miniCardSprite = GetMiniCardSpriteForConstraint(constraint);
            
            // m_focussedSlots is kept sorted, so one forward counter matches each focused slot as
            // i rises; an unsorted or duplicated list would skip later slots.
            bool isFocus = focusCounter < m_focussedSlots.Count && m_focussedSlots[focusCounter] == i;
            if (isFocus)
                focusCounter++;
            
            // Only non-empty constraints are animated; empty ones are set at once so the layout
            // has no blank gaps.
            if (m_shouldAnimateConstraints && constraint != CardConstraint.none)
            {
                delayed.Add((playerIndex, cardIndex, miniCardSprite, isFocus));
            }
            else
            {
                // update the display accordingly
                m_playerUIs[playerIndex].SetSprites(cardIndex, miniCardSprite, null, false, isFocus);
            }
        }

        if (delayed.Count > 0)
        {
            m_shouldAnimateConstraints = false;
            m_delayedShowConstraintsCoroutine = StartCoroutine(COShowDelayedConstraints());
            
            IEnumerator COShowDelayedConstraints()
            {
                // set the card back precisely as dictated by the method of ordering (delayed due to being new)
                foreach (var (playerIndex, cardIndex, miniCardSprite, isFocus) in delayed)
                {
                    // update the display accordingly
                    m_playerUIs[playerIndex].SetSprites(cardIndex, miniCardSprite, null, true, isFocus);
                    // Reveals one constraint every 0.3 seconds; 5 animated slots take about 1.5
                    // seconds.
                    yield return new WaitForSeconds(0.3f);
                }

                m_delayedShowConstraintsCoroutine = null;
            }
        }
    }
    
    public void SetFocussedSlots(params int[] slots)
    {
        m_focussedSlots.Clear();
        m_focussedSlots.AddRange(slots);
        // Sorted so the single forward counter in ShowConstraints and Refresh can match slots in
        // stack order.
        m_focussedSlots.Sort();
    }
    
    public void ClearFocussedSlots()
    {
        m_focussedSlots.Clear();
    }

    public void FocusSatisfyingSlots(bool value)
    {
        // toggle state
        m_focusSatisfyingSlots = value;
        
        // remove specific references as we will determine them at time of refresh
        ClearFocussedSlots();
    }
    
    public void Refresh(Cards cards, bool fromTop = true)
    {
        // allow passive (e.g. generic inits) ignoring if inactive
        if (!isActiveAndEnabled)
            return;

        if (m_delayedShowConstraintsCoroutine != null)
        {
            // stop displaying constraints
            StopCoroutine(m_delayedShowConstraintsCoroutine);
            m_delayedShowConstraintsCoroutine = null;
        }

        // do we need to auto-focus slots that could be satisfied by an extra card?
        if (m_focusSatisfyingSlots && !m_stack.IsSatisfiedBy(cards,CardState.Tracked, fromTop))
        {
            // can we add an extra card and satisfy the stack?
            var (canAutoSatisfyStack, focussedSlots) = CanOffsettingSatisfyStack(cards, fromTop, m_stack.StackDepth);
            if (canAutoSatisfyStack)
            {
                // set the satisfying cards as focussed
                SetFocussedSlots(focussedSlots.ToArray());
            }
        }

        // determine number of injog cards (to set feedback as 'incorrect' as default)
        int injogCount = -1;
        for (int i = 0; i < cards.Count; i++)
        {
            // get the SectionCard to look at
            if ((cards[i, fromTop].cardState & CardState.Injog) != 0)
            {
                // i is the position of the first injogged card, so every index below it is treated
                // as before the injog.
                injogCount = i;
                break;
            }
        }

        // set the card back precisely as dictated by the method of ordering
        int focusCounter = 0;
        
        for (int i = 0; i < StackDepth; i++)
        {
            // get the stack location in terms of player and position in their UI display
            var (playerIndex, cardIndex) = GetIndices(i); 
            
            # region Sprites
            // get the constraint to display from stack (or the revealed cards if overridden)
            CardConstraint constraint = m_stack.GetConstraint(i, cards, fromTop);
            
            // set if the index is within the provided list of cards (e.g. not past it because future not shown)
            bool isIndexValid = i < cards.Count;

            // set if the index is before the injog cards
            bool isIndexInjog = i < injogCount;
            
            // set if the card is still in play
            bool isCardTracked = isIndexValid && (cards[i, fromTop].cardState & CardState.Tracked) != 0;

            // set if the card is part of the stack
            bool isCardStacked = isIndexValid && (cards[i, fromTop].cardState & CardState.Stacked) != 0;

            // set if the card is correct - if the card is active and matches the constraint at that stack index
            bool isCardCorrect = isIndexValid && isCardTracked && constraint.IsSatisfiedByCard(cards[i, fromTop]);
            
            // set if to show a hint - in 'Normal' display only for a non-trivial constraint whose card has arrived or is before the injog
            bool showFeedback = m_constraintDisplayMode == ConstraintDisplayMode.Normal
                                && ((isCardTracked || isCardStacked || isIndexInjog) && constraint.IsNonTrivial);

            // get the sprite to represent the correct state of the card - a) remaining in hand, b) replaced in hand stack, c) drawn from deck, d) unknown yet
            var miniCardSprite = isCardTracked ? GetSpriteForCard(cards, fromTop, i) : isCardStacked ? miniSprites.backCardColorSprite : GetMiniCardSpriteForConstraint(constraint);
            
            // get the matching feedback icon (green/red tick cross)
            Sprite feedbackIcon = null;
            if (showFeedback)
            {
                var injogLockIcon = isCardCorrect ? feedbackLockCorrect : feedbackLockIncorrect;
                var depositedFeedbackIcon = isCardCorrect ? feedbackTick : feedbackCross;
                
                feedbackIcon = isIndexInjog ? injogLockIcon : depositedFeedbackIcon;
            }

            // get the tint for the feedback icon
            var tint = isIndexInjog ? isCardCorrect ? feedbackColourCorrect : feedbackColourIncorrect : Color.white;
            #endregion
            
            // determine if this is a focussed slot
            bool isFocus = focusCounter < m_focussedSlots.Count && m_focussedSlots[focusCounter] == i;
            if (isFocus)
                focusCounter++;

            
            // Passed into the animate parameter of SetSprites, so tracked cards animate.
            bool isInjog = isCardTracked;
            
            // update the display accordingly
            m_playerUIs[playerIndex].SetSprites(cardIndex, miniCardSprite, feedbackIcon, tint, isInjog, isFocus);
        }
        
        // clear focussed cards for any automated focusing setup
        if (m_focusSatisfyingSlots)
            ClearFocussedSlots();
    }

    /// <summary>
    /// Appends stacked dud cards one at a time, up to maxOffset, and reports the first count that
    /// satisfies the stack together with every slot whose constraint is then non-trivial.
    /// </summary>
    private (bool, List<int>) CanOffsettingSatisfyStack(Cards cards, bool fromTop, int maxOffset)
    {
        // setup display of next possible state
        Cards offsetCards = new Cards();
        foreach (var card in cards)
            offsetCards.Add(card);

        // add a standalone card until offsets are exhausted
        for (int i = 0; i < maxOffset; i++)
        {
            Card offsetCard = Card.CreateDud();
            offsetCard.AddState(CardState.Stacked);
            offsetCards.Add(offsetCard);
            
            // if this satisfies the stack return that information, along with the highlighted card index
            if (m_stack.IsSatisfiedBy(offsetCards, CardState.Tracked, fromTop))
            {
                List<int> focussedSlots = new List<int>();
                
                // add all constraints in the stack
                for (int k = 0; k < m_stack.StackDepth; k++)
                {
                    // if the card has had a constraint added from the current card list, auto-focus that slot
                    if (m_stack.GetConstraint(k, offsetCards, fromTop).IsNonTrivial)
                        focussedSlots.Add(k);
                }
                
                return (true, focussedSlots);
            }
        }

        return (false, null);
    }

    private Sprite GetSpriteForCard(Cards cards, bool fromTop, int i)
    {
        // if running with a limbo variant, show unknown until the last card
        return !m_limboVersion || m_limboCard.value == cards[i, fromTop] ? miniSprites.GetMiniCardSprite(cards[i, fromTop], false) : miniSprites.skullBlackSprite;
    }

    private Sprite GetMiniCardSpriteForConstraint(CardConstraint constraint)
    {
        // if playing with limbo we only know where the cards aren't, not which they are!
        if (m_limboVersion && constraint.IsNonTrivial)
            return miniSprites.limboConstraint;
        
        if (constraint.IsNonTrivial)
        {
            if (m_constraintDisplayMode == ConstraintDisplayMode.OnlyHighLow)
            {
                // Any constraint touching a face value is shown as one fixed high set, anything
                // else as one fixed low set, with all suits, so only high or low is revealed.
                CardValue face = (constraint.value & CardValue.Face) != 0 ? (CardValue) 7169 : (CardValue) 1022;
                CardConstraint masked = new CardConstraint(face, Suit.All);
                return miniSprites.GetMiniCardSpriteForConstraint(masked);
            }
            else if (m_constraintDisplayMode == ConstraintDisplayMode.Mystery)
            {
                return miniSprites.mysteryConstraint;
            }
        }

        return miniSprites.GetMiniCardSpriteForConstraint(constraint);
    }

    public void RefreshWithCardIndex(Cards cards, int cardIndex)
    {
        // allow passive (e.g. generic inits) ignoring if inactive
        if (!this.isActiveAndEnabled)
            return;
        
        // reorder cards
        m_refreshCards.Clear();
        
        // add all cards after the current card
        for (int i = cardIndex; i < cards.Count; i++)
            m_refreshCards.Add(cards[i, false]);
        
        // add all cards before the current card
        for (int i = 0; i < cardIndex; i++)
            m_refreshCards.Add(cards[i, false]);
        
        // refresh display
        Refresh(m_refreshCards, true);
    }

    public void RefreshWithInjoggedCards(Cards cards, bool fromTop = true)
    {
        // allow passive (e.g. generic inits) ignoring if inactive
        if (!this.isActiveAndEnabled)
            return;
        
        // reorder cards
        m_refreshCards.Clear();

        // add any injog cards from top if held from bottom
        if (!fromTop)
        {
            for (int i = 0; i < cards.Count; i++)
            {
                // get the SectionCard to look at
                if ((cards[i, fromTop].cardState & CardState.Injog) != 0)
                    m_refreshCards.Add(cards[i, fromTop]);
            }
        }

        // add all non-injog cards from top
        for (int i = 0; i < cards.Count; i++)
        {
            // get the SectionCard to look at
            if ((cards[i, fromTop].cardState & CardState.Injog) == 0)
                m_refreshCards.Add(cards[i, fromTop]);
        }

        // add any injog cards from top
        if (fromTop)
        {
            for (int i = 0; i < cards.Count; i++)
            {
                // get the SectionCard to look at
                if ((cards[i, fromTop].cardState & CardState.Injog) != 0)
                    m_refreshCards.Add(cards[i, fromTop]);
            }
        }

        // refresh display
        Refresh(m_refreshCards, fromTop);
    }
    public void RefreshRange(Cards cards, int bottom, int top)
    {
        // reorder cards
        m_refreshCards.Clear();
        
        // add all cards in the range
        for (int i = bottom; i < top; i++)
            m_refreshCards.Add(cards[i, false]);
        
        // refresh display
        Refresh(m_refreshCards, true);
    }
    
    public List<Vector3> GetCardPlacements()
    {
        List<Vector3> offsets = new List<Vector3>();
        
        // get the position of the UI card representing each stack position
        for (int i = 0; i < StackDepth; i++)
        {
            var (playerIndex, cardIndex) = GetIndices(i);
            offsets.Add(m_playerUIs[playerIndex].GetCardPosition(cardIndex));
        }
        
        return offsets;
    }

    public List<RectTransform> GetGroupTransforms()
    {
        List<RectTransform> transforms = new List<RectTransform>();
        foreach (var playerUI in m_playerUIs)
            transforms.Add(playerUI.transform as RectTransform);
        
        return transforms;
    }
    
    public List<RectTransform> GetCardTransforms()
    {
        List<RectTransform> transforms = new List<RectTransform>();
        
        // collect the transform of the UI card representing each stack position
        for (int i = 0; i < m_stack.StackDepth; i++)
        {
            var (playerIndex, cardIndex) = GetIndices(i);
            // get position of UI card representing the current stack position
            transforms.Add(m_playerUIs[playerIndex].GetCardTransform(cardIndex));
        }
        
        return transforms;
    }

    public void SetLayoutActive(bool active)
    {
        // Lets callers freeze the layout, for example while cards are moved by hand.
        GetComponent<LayoutGroup>().enabled = active;
    }
}
