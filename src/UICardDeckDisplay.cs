/*
 * Mirrors a CardsVar deck as a row of mini-card images and keeps it in step: SetupDisplay
 * instantiates one prefab per card, registers as the deck's listener and lays the row out one
 * frame later, and each raised event then runs UpdateDisplay, UpdateAltDisplay or
 * ShowAllBlankCards. m_deckDisplay and m_setupCardOrder are parallel lists, rebuilt on every
 * layout pass in deck order by matching cards on value and suit, while SetCardPosition tweens each
 * image and picks its sprite and gap from the card's state. With fadeAces set, a looping coroutine
 * pulses the borders of aces that have been reached.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UICardDeckDisplay : MonoBehaviour, IGameEventListener
{
    [Header("References")]
    [SerializeField]
    GameObject m_deckPrefab;
    [SerializeField]
    RectTransform m_displayParent;
    [SerializeField]
    SOSpriteDeck m_spriteUI;
    [SerializeField]
    CardVar m_limboCard;
    [SerializeField]
    IntVar m_resetCardCount;
    [SerializeField]
    BoolVar m_suspicionHidden;
    [Header("Settings")]
    [SerializeField]
    float m_backStackDistance;
    [SerializeField]
    float m_stackedDistance;
    [SerializeField]
    float m_deckSeperationDistance;
    [SerializeField]
    float m_unshuffledDeckDistance;
    [SerializeField]
    float m_injogPos;
    [SerializeField]
    float m_allBlankDistance;
    [Space]
    [SerializeField]
    float m_noSuspiciousHeight;
    [SerializeField]
    float m_defaultSuspicionHeight;

    private static Vector2 m_baseSize = new Vector2(1920, 1080);
    /// <summary>
    /// Ratio of the screen to a 1920x1080 reference, read once when the component is created; every
    /// gap and jog offset is multiplied by it, so at 1280x720 both factors are about 0.667 and a
    /// gap of 30 becomes 20.
    /// </summary>
    private Vector2 m_screenSize = new Vector2(Screen.width / m_baseSize.x, Screen.height / m_baseSize.y);

    public bool fadeAces;
    /// <summary>
    /// Set by SetupDisplay and cleared once no card is stacked or tracked; while false, raised
    /// events only show the blank layout.
    /// </summary>
    public bool trackedDeck;
    
    /// <summary>
    /// Parallel lists: entry k of m_setupCardOrder is the card whose image is entry k of
    /// m_deckDisplay.
    /// </summary>
    List<GameObject> m_deckDisplay;
    List<Card> m_setupCardOrder;
    List<GameObject> m_borders;
    bool m_altBehaviour;
    CardsVar m_cardsRef;
    IEnumerator m_fadeRoutine;
    bool m_limboVersion;

    /// <summary>
    /// Rebuilds the row from scratch for deck, one image per card in its current order. Call it
    /// before any update method, since they all read m_cardsRef and the two lists.
    /// </summary>
    public void SetupDisplay(CardsVar deck, bool alternativeBehaviour = false, bool limboVersion = false)
    {
        ClearDisplay();
        RectTransform trans = GetComponent<RectTransform>();
        // Row height follows the suspicion flag as it stands at setup only.
        trans.anchoredPosition = new Vector2(trans.anchoredPosition.x, m_suspicionHidden.value ? m_noSuspiciousHeight : m_defaultSuspicionHeight);
        // ClearDisplay has just set m_cardsRef to null, so for any non-null deck this registers
        // again.
        if(m_cardsRef != deck)
        {
            m_cardsRef = deck;
            m_cardsRef.RegisterListener(this);
        }
        m_altBehaviour = alternativeBehaviour;
        
        trackedDeck = true;

        m_setupCardOrder = new List<Card>();
        m_deckDisplay = new List<GameObject>();

        m_limboVersion = limboVersion;

        for(int i = 0; i < m_cardsRef.value.Count; ++i) 
        {
            m_setupCardOrder.Add(m_cardsRef.value[i]);

            m_deckDisplay.Add(Instantiate(m_deckPrefab, m_displayParent));
            // In the limbo version every card but the limbo card shows the skull sprite in place
            // of its face.
            Sprite sprite = m_limboVersion && m_limboCard.value != m_cardsRef.value[i] ? 
                m_spriteUI.skullBlackSprite : 
                m_spriteUI.GetMiniCardSprite(m_cardsRef.value[i]);

            // Only tracked cards show a face; others show a bent-back, bent-forward or plain back
            // sprite, with the backward bend checked first.
            bool isTracked = (m_cardsRef.value[i].cardState & CardState.Tracked) != CardState.None;
            m_deckDisplay[i].GetComponent<Image>().sprite = isTracked? sprite : m_cardsRef.value[i].isBentBackwards? m_spriteUI.bentBackwardSprite : m_cardsRef.value[i].isBentForwards? m_spriteUI.bentForwardSprite : m_spriteUI.backCardColorSprite;
        }

        if(fadeAces)
        {
            // m_borders starts empty; the update passes add ace borders as the card index reaches
            // them.
            m_borders = new List<GameObject>();
            m_fadeRoutine = FadeBorders();
            StartCoroutine(m_fadeRoutine);
        }
        else
        {
            for(int i = 0; i < m_deckDisplay.Count; ++i)
            {
                // Without fading, every card's fade is switched off and its border hidden.
                m_deckDisplay[i].GetComponent<CardUIFade>().isActive = false;
                m_deckDisplay[i].GetComponent<CardUIFade>().borderImage.SetActive(false);
            }
        }
        StartCoroutine(InitialUpdate());
    }

    /// <summary>
    /// Lays the row out around cardIndex after a deck change: clears stale runs of stacked or
    /// tracked cards, reorders and moves the images, collects reached aces, and switches to the
    /// blank layout when nothing is stacked or tracked.
    /// </summary>
    public void UpdateDisplay(int cardIndex, bool resetOrder = false)
    {
        // A cardIndex below the deck size is taken one lower: with 52 cards, 5 becomes 4 and 0
        // becomes -1, while 52 or more stays as is.
        if(cardIndex < m_cardsRef.value.Count)
            cardIndex -= 1;
        Vector3 lastPos = m_displayParent.position;

        bool found = false;
        // Deck index of the first injogged card, tracked or not; stays 0, with found false, when
        // there is none.
        int baseInjogIndex = 0;
        for(int i = 0; i < m_cardsRef.value.Count; ++i)
        {
            if(found == true)
                break;
            if(m_cardsRef.value[i].cardState == CardState.Injog || m_cardsRef.value[i].cardState == CardState.TrackedAndInjog)
            {
                found = true;
                baseInjogIndex = i;
            }
        }
        bool foundoutjog = false;
        // Same search for the first outjogged card.
        int baseOutjogIndex = 0;
        for(int i = 0; i < m_cardsRef.value.Count; ++i)
        {
            if(foundoutjog == true)
                break;
            if(m_cardsRef.value[i].cardState == CardState.Outjog || m_cardsRef.value[i].cardState == CardState.TrackedAndOutjog)
            {
                foundoutjog = true;
                baseOutjogIndex = i;
            }
        }
        
        // Walks runs of consecutive stacked or tracked cards; a run ends where the next card is
        // plain, injogged or outjogged, and is then dropped after possibly being reset. Stopping
        // at Count - 2 keeps i + 1 in range, so the last two cards are never collected.
        List<int> resetList = new List<int>();
        for(int i = 0; i < m_cardsRef.value.Count - 2; ++i)
        {
            if(m_cardsRef.value[i].cardState == CardState.Stacked || (m_cardsRef.value[i].cardState & CardState.Tracked) != CardState.None)
                resetList.Add(i);
            if(resetList.Count > 0)
            {
                if(m_cardsRef.value[i+1].cardState == CardState.None || m_cardsRef.value[i+1].cardState == CardState.Injog || m_cardsRef.value[i+1].cardState == CardState.Outjog)
                {
                    // With no jog, a run resets once its last card is m_resetCardCount or more
                    // behind the index: with a count of 3 and cardIndex 10, a run ending at 7
                    // resets but one ending at 8 stays. With one jog, runs ending more than the
                    // count before it reset, and so do runs past it once the index is more than
                    // the count beyond it. If both an injog and an outjog exist, no run resets.
                    if((i + m_resetCardCount.value <= cardIndex && !found && !foundoutjog) ||
                       (found && i + m_resetCardCount.value < baseInjogIndex && !foundoutjog) ||
                       (foundoutjog && i + m_resetCardCount.value < baseOutjogIndex && !found) ||
                       (found && cardIndex > baseInjogIndex + m_resetCardCount.value && i > baseInjogIndex && !foundoutjog) ||
                       (foundoutjog && cardIndex > baseOutjogIndex + m_resetCardCount.value && i > baseOutjogIndex && !found))
                    {
                        // A reset keeps any jog but drops tracked and stacked, so a tracked injog
                        // becomes a plain injog.
                        for(int j = 0; j < resetList.Count; ++j)
                        {
                            if(m_cardsRef.value[resetList[j]].cardState == CardState.TrackedAndInjog)
                                m_cardsRef.value[resetList[j]].SetState(CardState.Injog);
                            else if(m_cardsRef.value[resetList[j]].cardState == CardState.TrackedAndOutjog)
                                m_cardsRef.value[resetList[j]].SetState(CardState.Outjog);
                            else
                                m_cardsRef.value[resetList[j]].SetState(CardState.None);
                        }
                    }
                    resetList.Clear();
                }
            }
        }

        List<GameObject> tempList = new List<GameObject>();
        List<Card> tempCards = new List<Card>();
        // For each deck card, in deck order, the first image whose setup card has the same value
        // and suit is moved and appended to the new lists; cards sharing value and suit all match
        // that first entry.
        for(int i = 0; i < m_cardsRef.value.Count; ++i)
        {
            for(int j = 0; j < m_setupCardOrder.Count; ++j)
            {
                if(m_setupCardOrder[j].value == m_cardsRef.value[i].value && m_setupCardOrder[j].suit == m_cardsRef.value[i].suit)
                {
                    SetCardPosition(ref lastPos, m_cardsRef.value[i], cardIndex, i, m_deckDisplay[j].GetComponent<Image>(), ref tempList, ref tempCards, j, resetOrder);
                    break;
                }
            }
        }   

        // Each ace at or before cardIndex joins m_borders once, guarded by isActive; tempList is
        // now in deck order, so entry i is read as the image of deck card i.
        if(fadeAces)
        {
            for(int i = 0; i <= cardIndex; ++i)
            {
                if(i < m_cardsRef.value.Count && m_cardsRef.value[i].value == CardValue.Ace)
                {
                    if(tempList[i].GetComponent<CardUIFade>() && !tempList[i].GetComponent<CardUIFade>().isActive)
                    {
                        m_borders.Add(tempList[i].GetComponent<CardUIFade>().borderImage);
                        tempList[i].GetComponent<CardUIFade>().isActive = true;
                    }
                }
            }
        }

        // Swapping in the rebuilt lists keeps both parallel lists in the deck's current order for
        // the next pass.
        m_deckDisplay.Clear();
        m_setupCardOrder.Clear();
        m_deckDisplay = tempList;
        m_setupCardOrder = tempCards;

        // Once no card is stacked or tracked, the display stays in blank mode until the next
        // SetupDisplay.
        bool allBlank = true;
        for(int i = 0; i < m_cardsRef.value.Count; ++i)
        {
            if(m_cardsRef.value[i].cardState == CardState.Stacked || (m_cardsRef.value[i].cardState & CardState.Tracked) != CardState.None)
            {
                allBlank = false;
                break;
            }
        }
        if(allBlank)
        {
            trackedDeck = false;
            ShowAllBlankCards(cardIndex);
        }
    }

    /// <summary>
    /// Turns every image to the back sprite and strips tracked and stacked states while keeping any
    /// jog, then lays the row out again in deck order.
    /// </summary>
    public void ShowAllBlankCards(int cardIndex, bool instantResult = false)
    {
        if(cardIndex < m_cardsRef.value.Count)
            cardIndex -= 1;
        Vector3 lastPos = m_displayParent.position;
        // everything to back
        for(int i = 0; i < m_cardsRef.value.Count; ++i)
        {
            m_deckDisplay[i].GetComponent<Image>().sprite = m_spriteUI.backCardColorSprite;
            // A tracked jog becomes the plain jog, a plain jog stays, and any other state becomes
            // None.
            if(m_cardsRef.value[i].cardState == CardState.TrackedAndInjog)
                m_cardsRef.value[i].SetState(CardState.Injog);
            else if(m_cardsRef.value[i].cardState == CardState.TrackedAndOutjog)
                m_cardsRef.value[i].SetState(CardState.Outjog);
            else if(m_cardsRef.value[i].cardState != CardState.Injog && m_cardsRef.value[i].cardState != CardState.Outjog)
                m_cardsRef.value[i].SetState(CardState.None);
        }

        List<GameObject> tempList = new List<GameObject>();
        List<Card> tempCards = new List<Card>();
        for(int i = 0; i < m_cardsRef.value.Count; ++i)
        {
            for(int j = 0; j < m_setupCardOrder.Count; ++j)
            {
                if(m_setupCardOrder[j].value == m_cardsRef.value[i].value && m_setupCardOrder[j].suit == m_cardsRef.value[i].suit)
                {
                    SetCardPosition(ref lastPos, m_cardsRef.value[i], cardIndex, i, m_deckDisplay[j].GetComponent<Image>(), ref tempList, ref tempCards, j);
                    break;
                }
            }
        }   

        m_deckDisplay.Clear();
        m_setupCardOrder.Clear();
        m_deckDisplay = tempList;
        m_setupCardOrder = tempCards;
    }

    /// <summary>
    /// Same relayout and ace collection as UpdateDisplay, but without resetting runs or checking
    /// for an all-blank deck, so card states are left as they are.
    /// </summary>
    public void UpdateAltDisplay(int cardIndex, bool resetOrder = false)
    {
        if(cardIndex < m_cardsRef.value.Count)
            cardIndex -= 1;
        Vector3 lastPos = m_displayParent.position;

        List<GameObject> tempList = new List<GameObject>();
        List<Card> tempCards = new List<Card>();
        for(int i = 0; i < m_cardsRef.value.Count; ++i)
        {
            for(int j = 0; j < m_setupCardOrder.Count; ++j)
            {
                if(m_setupCardOrder[j].value == m_cardsRef.value[i].value && m_setupCardOrder[j].suit == m_cardsRef.value[i].suit)
                {
                    SetCardPosition(ref lastPos, m_cardsRef.value[i], cardIndex, i, m_deckDisplay[j].GetComponent<Image>(), ref tempList, ref tempCards, j, resetOrder);
                    break;
                }
            }
        }   

        if(fadeAces)
        {
            for(int i = 0; i <= cardIndex; ++i)
            {
                if(i < m_cardsRef.value.Count && m_cardsRef.value[i].value == CardValue.Ace)
                {
                    if(tempList[i].GetComponent<CardUIFade>() && !tempList[i].GetComponent<CardUIFade>().isActive)
                    {
                        m_borders.Add(tempList[i].GetComponent<CardUIFade>().borderImage);
                        tempList[i].GetComponent<CardUIFade>().isActive = true;
                    }
                }
            }
        }

        m_deckDisplay.Clear();
        m_setupCardOrder.Clear();
        m_deckDisplay = tempList;
        m_setupCardOrder = tempCards;
    }

    /// <summary>
    /// Appends the image at displayIndex and its card to the new lists, puts it at sibling index j
    /// so draw order follows deck order, and tweens it to lastPos over 0.15 seconds. lastPos is
    /// shared by ref across the whole pass: each case advances x by a gap chosen from the card's
    /// state and its place against cardIndex, so every position depends on all earlier cards.
    /// </summary>
    void SetCardPosition(ref Vector3 lastPos, Card card, int cardIndex, int j, Image img, ref List<GameObject> tempList, ref List<Card> tempCards, int displayIndex, bool resetOrder = false)
    {
        float moveSpeed = 0.15f;
        tempCards.Add(m_setupCardOrder[displayIndex]);
        tempList.Add(m_deckDisplay[displayIndex]);

        bool isAlt = m_limboVersion && m_limboCard.value != m_cardsRef.value[j];
        RectTransform tempTrans = m_deckDisplay[displayIndex].GetComponent<RectTransform>();
        // Completing running tweens snaps the image to its last target first, so quick successive
        // updates do not pile up moves.
        tempTrans.DOComplete();
        if(m_deckDisplay[displayIndex].GetComponent<RectTransform>())
            m_deckDisplay[displayIndex].GetComponent<RectTransform>().SetSiblingIndex(j);

        // A state with no case here leaves the image unmoved and lastPos unchanged, though the
        // image is still kept in the lists.
        switch(card.cardState)
        {
            case CardState.None:
            {
                img.sprite = m_spriteUI.backCardColorSprite;

                // The card at cardIndex is followed by the wide separation gap, except at index 0
                // in a reset-order pass; earlier cards pack at the back-stack gap and later ones
                // at the unshuffled gap. Example: with m_backStackDistance 10, a scale of 1 and
                // cardIndex 3, cards 0 to 2 land at x, x + 10 and x + 20.
                if(!resetOrder && j == cardIndex || resetOrder && j == cardIndex && cardIndex != 0)
                {
                    tempTrans.DOMove(lastPos, moveSpeed);
                    lastPos.x += m_deckSeperationDistance * m_screenSize.x;
                }
                else if(j < cardIndex)
                {
                    tempTrans.DOMove(lastPos, moveSpeed);
                    lastPos.x += m_backStackDistance * m_screenSize.x;
                }
                else
                {
                    tempTrans.DOMove(lastPos, moveSpeed);
                    lastPos.x += m_unshuffledDeckDistance * m_screenSize.x;
                }
            }
            break;
            // Stacked cards keep their current sprite and pack at the stacked gap wherever they
            // sit.
            case CardState.Stacked:
            {
                if(j == cardIndex && !resetOrder || j == cardIndex && resetOrder && cardIndex != 0)
                {
                    tempTrans.DOMove(lastPos, moveSpeed);
                    lastPos.x += m_deckSeperationDistance * m_screenSize.x;
                }
                else
                {
                    tempTrans.DOMove(lastPos, moveSpeed);
                    lastPos.x += m_stackedDistance * m_screenSize.x;
                }
            }
            break;
            case CardState.Tracked:
            case CardState.Stacked | CardState.Tracked:
            {
                // Tracked cards show their face, or the skull in the limbo version, and are kept
                // out of border fading.
                img.sprite = isAlt? m_spriteUI.skullBlackSprite : m_spriteUI.GetMiniCardSprite(m_cardsRef.value[j]);
                m_deckDisplay[displayIndex].GetComponent<CardUIFade>().ignore = true;
                m_deckDisplay[displayIndex].GetComponent<CardUIFade>().borderImage.SetActive(false);
                if(j == cardIndex && !resetOrder || j == cardIndex && resetOrder && cardIndex != 0)
                {
                    tempTrans.DOMove(lastPos, moveSpeed);
                    lastPos.x += m_deckSeperationDistance * m_screenSize.x;
                }
                else
                {
                    tempTrans.DOMove(lastPos, moveSpeed);
                    lastPos.x += m_stackedDistance * m_screenSize.x; 
                }
            }
            break;
            case CardState.Injog:
            {
                img.sprite = m_spriteUI.backCardColorSprite;
                if(j == cardIndex)
                {
                    // Injogs drop by m_injogPos and outjogs rise by it; y is restored right after
                    // the move so only this card is offset.
                    lastPos.y -= m_injogPos * m_screenSize.y;
                    tempTrans.DOMove(lastPos, moveSpeed);
                    lastPos.x += m_deckSeperationDistance * m_screenSize.x;
                    lastPos.y = m_displayParent.position.y;
                }
                else if(j < cardIndex)
                {
                    lastPos.y -= m_injogPos * m_screenSize.y;
                    tempTrans.DOMove(lastPos, moveSpeed);
                    lastPos.x += m_backStackDistance * m_screenSize.x;
                    lastPos.y = m_displayParent.position.y;

                }
                else
                {
                    lastPos.y -= m_injogPos * m_screenSize.y;
                    tempTrans.DOMove(lastPos, moveSpeed);
                    lastPos.x += m_unshuffledDeckDistance * m_screenSize.x;
                    lastPos.y = m_displayParent.position.y;
                }
            }
            break;
            case CardState.Outjog:
            {
                img.sprite = m_spriteUI.backCardColorSprite;
                if(j == cardIndex)
                {
                    lastPos.y += m_injogPos * m_screenSize.y;
                    tempTrans.DOMove(lastPos, moveSpeed);
                    lastPos.x += m_deckSeperationDistance * m_screenSize.x;
                    lastPos.y = m_displayParent.position.y;

                }
                else if(j < cardIndex)
                {
                    lastPos.y += m_injogPos * m_screenSize.y;
                    tempTrans.DOMove(lastPos, moveSpeed);
                    lastPos.x += m_backStackDistance * m_screenSize.x;
                    lastPos.y = m_displayParent.position.y;

                }
                else
                {
                    lastPos.y += m_injogPos * m_screenSize.y;
                    tempTrans.DOMove(lastPos, moveSpeed);
                    lastPos.x += m_unshuffledDeckDistance * m_screenSize.x;
                    lastPos.y = m_displayParent.position.y;
                }
            }
            break;
            case CardState.TrackedAndInjog:
            {
                // Tracked jogs combine the jog offset with the stacked gap, whether they sit
                // before or after cardIndex.
                img.sprite = isAlt? m_spriteUI.skullBlackSprite : m_spriteUI.GetMiniCardSprite(m_cardsRef.value[j]);
                m_deckDisplay[displayIndex].GetComponent<CardUIFade>().ignore = true;
                m_deckDisplay[displayIndex].GetComponent<CardUIFade>().borderImage.SetActive(false);
                if(j == cardIndex)
                {
                    lastPos.y -= m_injogPos * m_screenSize.y;
                    tempTrans.DOMove(lastPos, moveSpeed);
                    lastPos.x += m_deckSeperationDistance * m_screenSize.x;
                    lastPos.y = m_displayParent.position.y;

                }
                else
                {
                    lastPos.y -= m_injogPos * m_screenSize.y;
                    tempTrans.DOMove(lastPos, moveSpeed);
                    lastPos.x += m_stackedDistance * m_screenSize.x;    
                    lastPos.y = m_displayParent.position.y;

                }
            }
            break;
            case CardState.TrackedAndOutjog:
            {
                img.sprite = isAlt? m_spriteUI.skullBlackSprite : m_spriteUI.GetMiniCardSprite(m_cardsRef.value[j]);
                m_deckDisplay[displayIndex].GetComponent<CardUIFade>().ignore = true;
                m_deckDisplay[displayIndex].GetComponent<CardUIFade>().borderImage.SetActive(false);
                if(j == cardIndex)
                {
                    lastPos.y += m_injogPos * m_screenSize.y;
                    tempTrans.DOMove(lastPos, moveSpeed);
                    lastPos.x += m_deckSeperationDistance * m_screenSize.x;
                    lastPos.y = m_displayParent.position.y;

                }
                else
                {
                    lastPos.y += m_injogPos * m_screenSize.y;
                    tempTrans.DOMove(lastPos, moveSpeed);
                    lastPos.x += m_stackedDistance * m_screenSize.x;    
                    lastPos.y = m_displayParent.position.y;

                }
            }
            break;
        }
    }

    /// <summary>
    /// Stops every coroutine on this component, including the border pulse and a pending first
    /// layout, stops listening to the deck and destroys the images. The lists keep their old
    /// entries until SetupDisplay replaces them.
    /// </summary>
    public void ClearDisplay()
    {
        StopAllCoroutines();
        
        if(m_cardsRef != null)
        {
            m_cardsRef.UnregisterListener(this, false);
            m_cardsRef = null;
        }
        // Before the first setup there is nothing to destroy.
        if(m_deckDisplay == null || m_deckDisplay.Count == 0)
            return;
        List<GameObject> temp = new List<GameObject>(m_deckDisplay);

        for(int i = 0; i < temp.Count; ++i)
        {
            Destroy(m_deckDisplay[i]);
        }
    }

    /// <summary>
    /// Runs for each event the registered deck raises; the deck's own cardIndex drives the pass.
    /// </summary>
    public void OnEventRaised(GameEvent raisedEvent)
    {
        if(trackedDeck)
        {
            if(!m_altBehaviour)
                UpdateDisplay(m_cardsRef.value.cardIndex);
            else
                UpdateAltDisplay(m_cardsRef.value.cardIndex);
        }
        else
            ShowAllBlankCards(m_cardsRef.value.cardIndex, true);
    }

    private void OnDisable()
    {
        if(m_cardsRef != null)
        {
            m_cardsRef.UnregisterListener(this);
            m_cardsRef = null;
        }
    }

    /// <summary>
    /// Runs until stopped: while borders are registered, each second it fades every one not marked
    /// ignore, first to full alpha and then to zero on the next pass, over one second each.
    /// m_borders is copied at the start of each pass; with none registered it checks again next
    /// frame.
    /// </summary>
    IEnumerator FadeBorders()
    {
        bool fadeIn = false;
        List<GameObject> tempList = new List<GameObject>();
        while(true)
        {
            tempList.Clear();
            tempList = new List<GameObject>(m_borders);
            if(tempList.Count > 0)
            {
                for(int i = 0; i < tempList.Count; ++i)
                {
                    if(tempList[i].GetComponentInParent<CardUIFade>() && !tempList[i].GetComponentInParent<CardUIFade>().ignore)
                    {
                        if(!tempList[i].activeInHierarchy)
                            tempList[i].SetActive(true);
                        tempList[i].GetComponent<Image>().DOFade(fadeIn? 0 : 1, 1);
                    }
                }
                fadeIn = !fadeIn;
                yield return new WaitForSeconds(1.0f);
            }
            else
                yield return null;
        }
    }

    /// <summary>
    /// World positions of the last count images, last first: with 52 images and count 3 they come
    /// from indices 51, 50 and 49. A count larger than the row throws from the list indexer.
    /// </summary>
    public List<Vector3> GetCardsPositions(int count)
    {
        List<Vector3> tempList = new List<Vector3>();
        for(int i = 0; i < count; ++i)
        {
            tempList.Add(m_deckDisplay[m_deckDisplay.Count - 1 - i].GetComponent<RectTransform>().position);
        }
        return tempList;
    }

    /// <summary>
    /// Position i goes to the image at Count - 1 - i, the same mapping GetCardsPositions uses, so
    /// its list can be fed back in. Moves start 0.15 seconds apart, from the last position when
    /// reverse is set, and the final wait lets the last tween finish: three cards at a speed of 0.5
    /// take 3 × 0.15 + 0.5 = 0.95 seconds.
    /// </summary>
    public IEnumerator MoveCards(List<Vector3> cardPositions, float moveSpeed, float scale, bool reverse)
    {
        float delay = 0.15f;
        if(reverse)
        {
            for(int i = cardPositions.Count - 1; i >= 0; --i)
            {
                RectTransform targetTrans = m_deckDisplay[m_deckDisplay.Count - 1 - i].GetComponent<RectTransform>();
                targetTrans.DOComplete();
                targetTrans.DOMove(cardPositions[i], moveSpeed);
                targetTrans.DOScale(new Vector3(scale, scale, scale), moveSpeed);
                yield return new WaitForSeconds(delay);
            }
        }
        else
        {
            for(int i = 0; i < cardPositions.Count; ++i)
            {
                RectTransform targetTrans = m_deckDisplay[m_deckDisplay.Count - 1 - i].GetComponent<RectTransform>();
                targetTrans.DOComplete();
                targetTrans.DOMove(cardPositions[i], moveSpeed);
                targetTrans.DOScale(new Vector3(scale, scale, scale), moveSpeed);
                yield return new WaitForSeconds(delay);
            }
        }
        yield return new WaitForSeconds(moveSpeed);
    }

    /// <summary>
    /// Moves and scales one mini card, in its parent's space when local is set, and waits until
    /// the move is done.
    /// </summary>
    public IEnumerator MoveCard(int index, Vector3 cardPosition, float moveSpeed, float scale, bool local)
    {
        RectTransform targetTrans = m_deckDisplay[index].GetComponent<RectTransform>();
        targetTrans.DOComplete();
        if(local) targetTrans.DOLocalMove(cardPosition, moveSpeed);
        else targetTrans.DOMove(cardPosition, moveSpeed);
        targetTrans.DOScale(new Vector3(scale, scale, scale), moveSpeed);
        yield return new WaitForSeconds(moveSpeed);
    }

    /// <summary>
    /// Transforms in the current display order, which after a layout pass is deck order.
    /// </summary>
    public List<RectTransform> GetTransforms()
    {
        List<RectTransform> tempList = new List<RectTransform>();
        foreach(GameObject card in m_deckDisplay)
        {
            tempList.Add(card.GetComponent<RectTransform>());
        }
        return tempList;
    }
    
    /// <summary>
    /// Returns the raw setting, not scaled by m_screenSize as the layout gaps are.
    /// </summary>
    public float GetStackedOffset()
    {
        return m_stackedDistance;
    }

    /// <summary>
    /// One frame after setup, lays the row out with cardIndex 0 and resetOrder; since 0 becomes -1
    /// for a non-empty deck, every plain card takes the unshuffled gap.
    /// </summary>
    IEnumerator InitialUpdate()
    {
        yield return null;
        if(!m_altBehaviour)
            UpdateDisplay(0, true);
        else
            UpdateAltDisplay(0, true);
    }
}
