/*
 * Hands out one of four deck display panels from a single instance found in the scene. Every
 * getter first clears all four panels through ClearUI, so the panel it returns starts empty and
 * the others are left blank.
 */
using UnityEngine;

public class DeckDisplayUIController : MonoBehaviour
{
    public static DeckDisplayUIController Instance
    {
        get
        {
            // Searches the scene only when the cached field is null. Unity's null check also
            // treats a destroyed object as null, so a destroyed instance is looked up again.
            if (m_instance == null)
            {
                m_instance = FindObjectOfType<DeckDisplayUIController>();
            }
            return m_instance;
        }
    }

    private static DeckDisplayUIController m_instance;
    [SerializeField] private UICardDeckDisplay m_shuffleUI;
    [SerializeField] private PileUnpileDeckDisplay m_pileUnpileUI;
    [SerializeField] private DealerDeckDisplayUI m_expertDealerUI;
    [SerializeField] private DealerDeckDisplayUI m_secondDealDealerUI;

    public UICardDeckDisplay GetShuffleUI()
    {
        ClearUI();

        return m_shuffleUI;
    }

    public PileUnpileDeckDisplay GetPileUnpileUI()
    {
        ClearUI();

        return m_pileUnpileUI;
    }

    /// <summary>
    /// When expert is true this returns the expert dealer panel; when false it returns the
    /// second-deal panel.
    /// </summary>
    public DealerDeckDisplayUI GetDealerUI(bool expert)
    {
        ClearUI();

        if (!expert)
        {
            return m_secondDealDealerUI;
        }

        return m_expertDealerUI;
    }

    /// <summary>
    /// Clears all four serialized panels, so all four must be assigned in the inspector before any
    /// getter is called.
    /// </summary>
    public void ClearUI()
    {
        m_shuffleUI.ClearDisplay();
        m_pileUnpileUI.ClearDisplay();
        m_expertDealerUI.ClearExistingList();
        m_secondDealDealerUI.ClearExistingList();
    }
}
