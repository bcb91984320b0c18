/*
 * Keeps a TMP text showing the IntRef's value as a number. It refreshes on enable, on disable and
 * whenever one of the listed GameEvents is raised. Listeners are registered only while the
 * component is enabled.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class SetTextToNumber : MonoBehaviour, IGameEventListener
{
    [SerializeField]
    private IntRef number;

    [SerializeField]
    private GameEvent[] updateOn;

    private TMP_Text m_tmpText;

    private void Awake()
    {
        // Running OnValidate here means warnings about null updateOn entries also appear at
        // runtime.
        OnValidate();
        m_tmpText = GetComponent<TMP_Text>();
    }

    private void OnEnable()
    {
        // Null entries are skipped; OnValidate warns about them.
        foreach (GameEvent e in updateOn)
            if (e != null)
                e.RegisterListener(this);

        UpdateText();
    }

    private void OnDisable()
    {
        foreach (GameEvent e in updateOn)
            if (e != null)
                e.UnregisterListener(this, false);

        UpdateText();
    }

    private void UpdateText()
    {
        // Uses int.ToString with the current culture; for example, 1500 is shown as "1500".
        m_tmpText.text = number.value.ToString();
    }

    public void OnEventRaised(GameEvent raisedEvent)
    {
        UpdateText();
    }

    private void OnValidate()
    {
        foreach (GameEvent e in updateOn)
            if (e == null)
                Debug.LogWarning("SetTextToNumber of '" + name + "' has null entry in updateOn list.", gameObject);
    }
}
