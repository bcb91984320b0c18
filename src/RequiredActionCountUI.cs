/*
 * Shows progress toward a required number of actions, as either completed or remaining out of the
 * total depending on countUp. Each update stores the new count and pushes freshly built text to
 * the localised label. The same text is also supplied through the label's processing callback,
 * which Start registers.
 */
using Fentafen.Localisation;
using TMPro;
using UnityEngine;

public class RequiredActionCountUI : MonoBehaviour
{
    [SerializeField] private GameObject container = null;
    [SerializeField] private TMP_Text label = null;
    [SerializeField] private LocalisedText localisedLabel = null;
    [SerializeField] private bool countUp = false;
    [SerializeField] private string countUpLabel = null;
    [SerializeField] private string countDownLabel = null;

    private int m_actionsRequired = 0;

    private int m_actionsCompleted = 0;

    protected void Start()
    {
        if (localisedLabel != null)
            localisedLabel.ProcessTextCallback += Label_ProcessText;
    }

    public void Initialise(int actionsRequired)
    {
        m_actionsRequired = actionsRequired;
        m_actionsCompleted = 0;

        // The counter is hidden when no actions are required, that is for zero or a negative
        // count.
        container.SetActive(m_actionsRequired > 0);

        Refresh();
    }

    public void UpdateActionsCompleted(int actionsCompleted)
    {
        m_actionsCompleted = actionsCompleted;
        Refresh();
    }

    public void UpdateActionsRemaining(int actionsRemaining)
    {
        // Converts a remaining count back to completed; for example, 5 required and 2 remaining
        // gives 3 completed.
        m_actionsCompleted = m_actionsRequired - actionsRemaining;
        Refresh();
    }

    public void IncrementActionsCompleted()
    {
        m_actionsCompleted++;
        Refresh();
    }

    private void Refresh()
    {
        localisedLabel.SetText(LabelText);
    }

    string Label_ProcessText(string text)
    {
        return LabelText;
    }

    private string LabelText
    {
        get
        {
            // Only the details text from the lookup is shown, followed by the value. For example,
            // counting down with 3 of 5 completed shows 2/5.
            LocalisationManager.Instance.GetText(countUp ? countUpLabel : countDownLabel, out var labelText, out var detailsText);
            var value = countUp ? m_actionsCompleted : (m_actionsRequired - m_actionsCompleted);
            return $"<nobr>{detailsText}: <size=150%><br>{value}/{m_actionsRequired}</size></nobr>";
        }
    }
}
