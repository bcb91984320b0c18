/*
 * Builds a row of seat columns from the prefab, flattens every visible card slot into one list
 * ordered by try, and paints those slots from the end of a card sequence. One of the
 * DisplayPlayers overloads must run first, because the refresh, blank, highlight and placement
 * methods read the lists it rebuilds, and each rebuild destroys the previous seats. The table-data
 * overload takes portraits from the table's seats, while the count-based overload puts the
 * accomplice sprite at a chosen or random seat. The tutorial helpers slide the whole panel between
 * configured heights.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// UI controller for managing the card display with card players based on last card tracking
/// </summary>
public class SingleStackCardUIController : MonoBehaviour
{
    [Header("References")]
    [SerializeField]
    private GameObject m_playerPrefab;
    [SerializeField]
    private Transform m_displayParent;
    [SerializeField]
    private Sprite[] m_playerSprites;
    [SerializeField]
    private Sprite m_accompliceSprite;
    [SerializeField]
    private SOSpriteDeck m_miniSprites;
    [SerializeField]
    private bool m_allowAccompliceAnyPosition = false;
    [SerializeField]
    private TableDataRef table;

    [SerializeField]
    private bool useTableData = false;


    [Header("Tutorial")]
    [SerializeField]
    private Vector3 m_startPosition;
    [SerializeField]
    private Vector3 m_endPosition;
    [SerializeField]
    private float m_fadeTime;

    private List<SingleStackCardPlayerUI> m_displayUI;
    private List<Image> m_displayImages;
    private Card m_trackedCard;

    private Vector2 m_initialPosition;

    private void Awake()
    {
        // Recorded once so that non-practise rebuilds can snap the panel back after the intro
        // tweens have moved it.
        m_initialPosition = transform.GetComponent<RectTransform>().anchoredPosition;
    }

    public void DisplayPlayers(Cards cards, int tryCount, bool practiseMode = false)
    {
        if (!practiseMode)
        {
            GetComponent<RectTransform>().anchoredPosition = m_initialPosition;
        }
        if (m_displayUI != null && m_displayUI.Count > 0)
        {
            for(int i = 0; i < m_displayUI.Count; i++)
            {
                Destroy(m_displayUI[i].gameObject);
            }
        }
        m_displayUI = new List<SingleStackCardPlayerUI>();
        m_displayImages = new List<Image>();

        foreach (var talker in table.value.seats)
        {
            SingleStackCardPlayerUI displayUI = Instantiate(m_playerPrefab, m_displayParent).GetComponent<SingleStackCardPlayerUI>();
            // In practise mode, only the seat whose talker has this exact name gets visible
            // feedback.
            displayUI.ShouldDisplayFeedback(practiseMode, talker.talker.characterName == "Comte de Saint-Germain");

            m_displayUI.Add(displayUI);
            displayUI.SetupDisplay(talker.talker.GetPortrait("neutral", true), tryCount);
            m_displayImages.AddRange(displayUI.CardDisplays());
        }

        // Regroups the images from seat-major to try-major order, where image j belongs to try j %
        // tryCount. For example, two seats with tryCount 3 turn [s0t0,s0t1,s0t2,s1t0,s1t1,s1t2]
        // into [s0t0,s1t0,s0t1,s1t1,s0t2,s1t2]. This relies on each seat adding exactly tryCount
        // active images.
        var newOrderImages = new List<Image>();
        for (int i = 0; i < tryCount; i++)
        {
            for (int j = i; j < m_displayImages.Count; j += tryCount)
            {
                newOrderImages.Add(m_displayImages[j]);
            }
        }
        m_displayImages.Clear();
        m_displayImages.AddRange(newOrderImages);
        // Passing true paints card backs without resetting any card states.
        ShowAllBlank(cards, true);
    }

    public void DisplayPlayers(Cards cards, int playerCount, int tryCount, int targetPosition = -1, bool practiseMode = false)
    {
        // With table data enabled, playerCount and targetPosition are ignored.
        if (useTableData)
        {
            DisplayPlayers(cards, tryCount, practiseMode);
            return;
        }

        if (!practiseMode)
        {
            GetComponent<RectTransform>().anchoredPosition = m_initialPosition;
        }

        if (m_displayUI != null && m_displayUI.Count > 0)
        {
            for (int i = 0; i < m_displayUI.Count; i++)
            {
                Destroy(m_displayUI[i].gameObject);
            }
        }

        m_displayUI = new List<SingleStackCardPlayerUI>();
        m_displayImages = new List<Image>();

        List<Sprite> spriteList = m_playerSprites.ToList();
        List<Sprite> assignedSpritesFinal = new List<Sprite>();
        // The accomplice sprite sits at index 0, followed by the first playerCount-1 sprites of
        // m_playerSprites in array order, so that array needs at least that many entries.
        assignedSpritesFinal.Add(m_accompliceSprite);
        for (int i = 0; i < playerCount - 1; i ++)
        {
            int randomPos = 0;
            assignedSpritesFinal.Add(spriteList[randomPos]);
            spriteList.RemoveAt(randomPos);
        }

        // A negative targetPosition picks a random seat. Without any-position permission the range
        // starts at 1, so seat 0 is never the accomplice. The integer Random.Range excludes its
        // maximum, so the highest possible seat is playerCount-1.
        int accompliceNum = targetPosition < 0 ? UnityEngine.Random.Range(m_allowAccompliceAnyPosition ? 0 : 1, playerCount) : targetPosition;
        bool toggle = false;
        for (int i = 0; i < playerCount; i++)
        {
            //Spawn gameobject and sprite here
            SingleStackCardPlayerUI displayUI = Instantiate(m_playerPrefab, m_displayParent).GetComponent<SingleStackCardPlayerUI>();
            m_displayUI.Add(displayUI);
            // In this overload, only seat 1 gets visible feedback in practise mode, whichever seat
            // holds the accomplice.
            displayUI.ShouldDisplayFeedback(practiseMode, i == 1);

            //Determine which sprite should be used 
            int random = 0;
            // Each pick removes its sprite from the list. Seats before the accomplice take index
            // 1, or a random index when any position is allowed. The accomplice seat takes index
            // 0, and once toggle is set every later seat takes index 0. For example, with sprites
            // A(accomplice),B,C and accomplice seat 1: seat 0 takes B, seat 1 takes A, and seat 2
            // takes C.
            if (i != accompliceNum)
            {
                if (!toggle)
                {
                    random = m_allowAccompliceAnyPosition ? UnityEngine.Random.Range(0, assignedSpritesFinal.Count) : 1;
                }
                else
                {
                    random = 0; //The last accomplice itteration always just displays the next sprite if others are false
                }
            }
            else
            {
                toggle = true;
            }
            m_displayUI[i].SetupDisplay(assignedSpritesFinal[random], tryCount);
            assignedSpritesFinal.RemoveAt(random);
            m_displayImages.AddRange(m_displayUI[i].CardDisplays());
        }

        var newOrderImages = new List<Image>();
        for (int i = 0; i < tryCount; i++)
        {
            for (int j = i; j < m_displayImages.Count; j += tryCount)
            {
                newOrderImages.Add(m_displayImages[j]);
            }
        }
        m_displayImages.Clear();
        m_displayImages.AddRange(newOrderImages);
        ShowAllBlank(cards, true);
    }

    public void RefreshDisplay(int lookEndPos, Cards cards)
    {

        for (int i = m_displayImages.Count - 1; i >= 0; i--)
        {
            // Image i shows the card i places before lookEndPos, so later images show earlier
            // cards. Positions before the start of the sequence, and untracked cards, show the
            // card back. For example, with lookEndPos 3, image 0 shows card 2, image 2 shows card
            // 0, and image 3 shows a back.
            if ((lookEndPos - 1) - i >= 0 && cards[(lookEndPos - 1) - i, false].cardState == CardState.Tracked)
            {
                Sprite sprite = m_miniSprites.GetMiniCardSprite(cards[(lookEndPos - 1) - i, false]);
                m_displayImages[i].sprite = sprite;                    
            }
            else
            {
                Sprite sprite = m_miniSprites.backCardSprite;
                m_displayImages[i].sprite = sprite;
            }
        }
    }

    public void RefreshDisplay(Cards cards, bool resetBack = true)
    {
        for (int i = m_displayImages.Count - 1; i >= 0; i--)
        {
            // Uses the same mapping counted back from the end of the whole sequence, so
            // cards.Count must be at least the number of images.
            if(cards[(cards.Count - 1) - i, false].cardState == CardState.Tracked)
            {
                Sprite sprite = m_miniSprites.GetMiniCardSprite(cards[(cards.Count - 1) - i, false]);
                m_displayImages[i].sprite = sprite;
                // Feedback seat and try index come from image index i, which is ordered seat-first
                // within each try; an ace counts as correct.
                m_displayUI[i % m_displayUI.Count].ShowFeedback(cards[(cards.Count - 1) - i, false].value == CardValue.Ace, i / m_displayUI.Count);
            }
            else
            {
                // Untracked cards in the window are reset to no state. When resetBack is false,
                // the slot keeps its current sprite.
                cards[(cards.Count - 1) - i, false].SetState(CardState.None);
                if (resetBack)
                {
                    Sprite sprite = m_miniSprites.backCardSprite;
                    m_displayImages[i].sprite = sprite;
                }
            }
        }
    }

    public void ShowAllBlank(Cards cards, bool initialStart = false)
    {
        for (int i = 0; i < m_displayImages.Count; i++)
        {
            Sprite sprite = m_miniSprites.backCardSprite;
            m_displayImages[i].sprite = sprite;
        }
        // Card states are cleared only on a non-initial call, so building the display does not
        // wipe the existing states.
        if (!initialStart)
        {
            for (int i = 0; i < cards.Count; i++)
            {
                cards[i, false].SetState(CardState.None);
            }
        }
    }

    public void IntroSetup()
    {
        StopAllCoroutines();
        // Stops the coroutines this controller has started, keeps the saved x, and moves y to the
        // intro start height.
        GetComponent<RectTransform>().anchoredPosition = new Vector2(m_initialPosition.x, m_startPosition.y);
    }

    //intro animations
    public IEnumerator MoveUI(bool down, float speed)
    {
        if (down)
        {
            GetComponent<RectTransform>().DOAnchorPosY(m_endPosition.y, speed);
        }
        else
        {
            GetComponent<RectTransform>().DOAnchorPosY(m_startPosition.y, speed);
        }

        // The wait matches the tween length, so a caller that yields on this coroutine resumes
        // when the slide ends.
        yield return new WaitForSeconds(speed);
    }

    public void DisplayHighlight(bool instant = false)
    {
        // The tutorial highlight shows an ace on seat 1 and needs at least two seats; with fewer,
        // nothing happens.
        if (m_displayUI.Count >= 2)
        {
            m_displayUI[1].ChangeDisplay(m_miniSprites.GetMiniCardSprite(CardValue.Ace, false), m_fadeTime, instant);
        }
    }

    public List<Vector3> GetCardPlacements()
    {
        List<Vector3> l = new List<Vector3>();
        for (int i = 0; i < m_displayImages.Count; i++)
        {
            // World positions of each slot's RectTransform, in the same try-major order as the
            // image list.
            l.Add(m_displayImages[i].GetComponent<RectTransform>().position);
        }
        return l;
    }

}
