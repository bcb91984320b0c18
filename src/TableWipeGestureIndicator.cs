using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows whichever suit score is highest, or in Value mode the bound card itself, refreshed every
/// LateUpdate.
/// </summary>
public class TableWipeGestureIndicator : MonoBehaviour
{
    public bool ShowCountIcon = false;

    [Header("Suit Icon")]
    [SerializeField] private GameObject m_suitIndicatorBackground = default;
    [SerializeField] private Image m_suitIndicator = default;
    [SerializeField] private Image m_suitIndicatorBase = default;
    // must be indexed to match `Cards.SuitIndexToSuit`
    [SerializeField]
    private Sprite[] suitIcons = default;

    // the little counter badge icon that indicates the number of cards of a given order are present
    [Header("Counter Icon")]
    [SerializeField] private Image m_counterImg = default;
    // must be indexed to match valid card counts (0-3)... 3 will be used as a ceiling
    [SerializeField] private Sprite[] m_counterIcons = default;

    [Header("Card Icon (Advanced Mode)")]
    // displayed when advanced mode enabled but no active card... gets replaced by the card
    [SerializeField] private GameObject m_advancedEmptyBackground = default;
    [SerializeField] private GameObject m_advancedContainer = default;
    [SerializeField] private Image m_advancedCardDisplay = default;
    [SerializeField] private SOSpriteDeck m_deckSprites = default;

    [Header("Data Bindings")]
    [SerializeField]
    private FloatRef[] scores = default;
    [SerializeField]
    private CardValueRef cardValue = default;

    private Mode m_mode = Mode.Suit;

    public Mode DisplayMode
    {
        set
        {
            m_mode = value;
            // Applying immediately only while enabled; otherwise OnEnable picks the new mode up.
            if (enabled) Initialise();
        }
    }

    public enum Mode
    {
        Suit, Value, SuitAndValue
    }

    private void Initialise()
    {
        // Only Suit mode keeps the suit background; SuitAndValue and Value hide it.
        m_suitIndicatorBackground.SetActive(m_mode == Mode.Suit);
        if (m_mode == Mode.SuitAndValue)
        {
            m_advancedContainer.SetActive(true);
        }
        else if (m_mode != Mode.Value)
        {
            m_advancedContainer.SetActive(false);
        }

        // Value mode leaves the empty background to LateUpdate, which toggles it from whether a
        // card is bound.
        if (m_mode != Mode.Value)
        {
            m_advancedEmptyBackground.SetActive(false);
        }
    }

    private void OnEnable()
    {
        Initialise();
    }

    private void OnDisable()
    {
        // Disabling the component also deactivates its whole GameObject.
        gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
        if (m_mode == Mode.Value)
        {
            // A default CardValue counts as no card.
            bool hasCard = cardValue.value != default(CardValue);
            m_advancedEmptyBackground.SetActive(!hasCard);
            m_advancedContainer.SetActive(hasCard);
            // suit is empty if there's no card?... I think that's fine
            m_advancedCardDisplay.sprite = hasCard
                ? m_deckSprites.GetMiniCardSprite(cardValue.value, false)
                : null;
            return;
        }
        // Starting below zero means any non-negative score wins, so index is only left at -1 when
        // every score is negative or the array is empty.
        float max = -1;
        int index = -1;

        for (int i = 0; i < scores.Length; i++)
        {
            if (scores[i].value > max)
            {
                // new max??
                max = scores[i].value;
                index = i;
            }
        }

        // get our count value (0, 1, 2, 3...)
        int count = Mathf.FloorToInt(max);

        // and get sprites
        if (m_mode == Mode.SuitAndValue) // advanced mode
        {
            // Below a score of 1 the card sprite ignores the leading suit; from 1 up the leading
            // suit is passed in.
            m_advancedCardDisplay.sprite = max < 1
                ? m_deckSprites.GetMiniCardSprite(cardValue.value, false)
                : m_deckSprites.GetMiniCardSprite(Cards.SuitIndexToSuit(index), cardValue.value, false);
        }
        else
        {
            // With max 0.4 the base stays hidden (no) until the score passes zero, and the fill
            // shows 40%.
            var active = max > 0;
            m_suitIndicatorBase.gameObject.SetActive(active);
            // This indexing needs at least one score at or above -1, or index stays -1.
            m_suitIndicatorBase.sprite = suitIcons[index];
            m_suitIndicator.sprite = suitIcons[index];
            m_suitIndicator.fillAmount = Mathf.Clamp01(max);

            // and the counter
            bool showIcon = ShowCountIcon && count > 0;

            m_counterImg.enabled = showIcon; // bit barbaric
            // A count of 1 picks icon 0; counts past the array length reuse the last icon.
            if (showIcon)
            {
                // we start at zero
                m_counterImg.sprite = m_counterIcons[Mathf.Clamp(count - 1, 0, m_counterIcons.Length - 1)];
            }
        }
    }
}
