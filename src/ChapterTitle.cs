/*
 * Decides at scene start whether to show a chapter title card, and then moves on to the next
 * scene. The chapter is the map location's section for the visit ID. The card is shown when that
 * section is above the stored current chapter, or when always-show is set; otherwise the next
 * scene loads at once. While the card is shown, a Continue input hides it and then loads the next
 * scene, and a flag stops repeated transitions.
 */
using Fentafen.Localisation;
using Scenes;
using UI;
using UnityEngine;
using UnityEngine.InputSystem;

public class ChapterTitle : MonoBehaviour
{
    /// <summary>
    /// Localisation keys per chapter, indexed by section number, so only sections 0 to 3 are valid;
    /// each chapter has five quote and source pairs.
    /// </summary>
    readonly ChapterInfo[] m_Chapters = new ChapterInfo[]
    {
        new (
            "CHAPTER1_TITLE",
            "CHAPTER1",
            new Quote[]
            {
                new ("CHAPTER1_QUOTE1", "CHAPTER1_SOURCE1"),
                new ("CHAPTER1_QUOTE2", "CHAPTER1_SOURCE2"),
                new ("CHAPTER1_QUOTE3", "CHAPTER1_SOURCE3"),
                new ("CHAPTER1_QUOTE4", "CHAPTER1_SOURCE4"),
                new ("CHAPTER1_QUOTE5", "CHAPTER1_SOURCE5"),
            }
         ),
        new (
            "CHAPTER2_TITLE",
            "CHAPTER2",
            new Quote[]
            {
                new ("CHAPTER2_QUOTE1", "CHAPTER2_SOURCE1"),
                new ("CHAPTER2_QUOTE2", "CHAPTER2_SOURCE2"),
                new ("CHAPTER2_QUOTE3", "CHAPTER2_SOURCE3"),
                new ("CHAPTER2_QUOTE4", "CHAPTER2_SOURCE4"),
                new ("CHAPTER2_QUOTE5", "CHAPTER2_SOURCE5"),
            }
         ),
        new (
            "CHAPTER3_TITLE",
            "CHAPTER3",
            new Quote[]
            {
                new ("CHAPTER3_QUOTE1", "CHAPTER3_SOURCE1"),
                new ("CHAPTER3_QUOTE2", "CHAPTER3_SOURCE2"),
                new ("CHAPTER3_QUOTE3", "CHAPTER3_SOURCE3"),
                new ("CHAPTER3_QUOTE4", "CHAPTER3_SOURCE4"),
                new ("CHAPTER3_QUOTE5", "CHAPTER3_SOURCE5"),
            }
         ),
        new (
            "CHAPTER4_TITLE",
            "CHAPTER4",
            new Quote[]
            {
                new ("CHAPTER4_QUOTE1", "CHAPTER4_SOURCE1"),
                new ("CHAPTER4_QUOTE2", "CHAPTER4_SOURCE2"),
                new ("CHAPTER4_QUOTE3", "CHAPTER4_SOURCE3"),
                new ("CHAPTER4_QUOTE4", "CHAPTER4_SOURCE4"),
                new ("CHAPTER4_QUOTE5", "CHAPTER4_SOURCE5"),
            }
         ),
    };

    [Header("Settings")]
    [SerializeField] MapLocation m_MapLocation;
    [SerializeField] int m_VisitID;
    [SerializeField] bool m_AlwaysShow;

    [Header("Vars")]
    [SerializeField] IntVar m_CurrentChapterVar;

    [Header("Components")]
    [SerializeField] LocalisedText m_Title;
    [SerializeField] LocalisedText m_Chapter;
    [SerializeField] LocalisedText m_Quote;
    [SerializeField] LocalisedText m_Source;
    [SerializeField] UIButton m_ContinueButton;
    [SerializeField] UIShowable m_Showable;

    /// <summary>
    /// Set as soon as any transition begins, so later Continue presses are ignored.
    /// </summary>
    bool m_IsTransitioning;

    protected void Start()
    {
        // The handler is added in Start and removed in OnDestroy, while the action map itself is
        // switched on and off in OnEnable and OnDisable.
        InputManager.Instance.MiscInputActions.SceneTransition.Continue.performed += InputActions_Continue;

        int selectionID = m_MapLocation.GetSection(m_VisitID);

        // Example: with the stored chapter at 1, section 2 counts as new and is shown, while
        // section 1 again skips the title unless m_AlwaysShow is set.
        bool foundNewChapter = selectionID > m_CurrentChapterVar.value;

        if (m_AlwaysShow || foundNewChapter)
        {
            // With m_AlwaysShow, the stored chapter is overwritten even by a lower section;
            // section 0 over a stored 2 sets it to 0.
            m_CurrentChapterVar.value = selectionID;
            GoToChapterScreen();
        }
        else
        {
            GoToNextScene(immediately: true);
        }
    }

    protected void OnEnable()
    {
        InputManager.Instance.RegisterActionMap(InputManager.Instance.MiscInputActions.SceneTransition);
    }

    protected void OnDisable()
    {
        InputManager.Instance.UnregisterActionMap(InputManager.Instance.MiscInputActions.SceneTransition);
    }

    protected void OnDestroy()
    {
        InputManager.Instance.MiscInputActions.SceneTransition.Continue.performed -= InputActions_Continue;
    }

    private void GoToChapterScreen()
    {
        // The same section number indexes m_Chapters, so a section outside 0 to 3 throws here.
        var data = m_Chapters[m_MapLocation.GetSection(m_VisitID)];

        // The integer Random.Range excludes its upper bound, so each of the five quotes is equally
        // likely.
        int quoteIdx = Random.Range(0, data.m_Quotes.Length);

        var quoteData = data.m_Quotes[quoteIdx];

        m_Title.Ref()?.SetText(data.m_TitleID);
        m_Chapter.Ref()?.SetText(data.m_ChapterID);
        m_Quote.Ref()?.SetText(quoteData.m_QuoteID);
        m_Source.Ref()?.SetText(quoteData.m_SourceID);
        m_Showable.Ref()?.Show();
    }

    private void GoToNextScene(bool immediately)
    {
        m_IsTransitioning = true;

        // The scene is chosen in order: the carriage scene, then the location scene if that is
        // blank, then the main scene.
        if (immediately)
        {
            string nextScene = m_MapLocation.GetCarriageScene(m_VisitID);
            nextScene = string.IsNullOrWhiteSpace(nextScene) ? m_MapLocation.GetLocationScene(m_VisitID) : nextScene;
            nextScene = string.IsNullOrWhiteSpace(nextScene) ? m_MapLocation.GetMainScene(m_VisitID) : nextScene;

            SceneLoadManager.Instance.LoadScene(nextScene);
        }
        else
        {
            StartCoroutine(GoToNextScene_Coroutine());
        }
    }

    private void InputActions_Continue(InputAction.CallbackContext context)
    {
        // Continue is ignored once any transition has started, including the immediate one made
        // when the title is skipped.
        if (!m_IsTransitioning)
        {
            GoToNextScene(immediately: false);
        }
    }

    private System.Collections.IEnumerator GoToNextScene_Coroutine()
    {
        if (m_Showable != null)
        {
            m_Showable.Hide();

            // Unscaled time is used, so the hide wait still ends when Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(m_Showable.HideDuration);
        }

        GoToNextScene(immediately: true);
    }

    private readonly struct ChapterInfo
    {
        public readonly string m_TitleID;
        public readonly string m_ChapterID;
        public readonly Quote[] m_Quotes;

        public ChapterInfo(string titleID, string chapterID, Quote[] quotes)
        {
            m_TitleID = titleID;
            m_ChapterID = chapterID;
            m_Quotes = quotes;
        }
    }

    private readonly struct Quote
    {
        public readonly string m_QuoteID;
        public readonly string m_SourceID;

        public Quote(string quoteID, string sourceID)
        {
            m_QuoteID = quoteID;
            m_SourceID = sourceID;
        }
    }
}
