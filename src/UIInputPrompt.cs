/*
 * Shows one button prompt as an icon and a localised label. It listens to InputManager from Start
 * until destroy and refreshes on each raised event, on enable and on Set, looking the icon up from
 * InputUIManager by the stored button.
 */
using Fentafen.Localisation;
using UnityEngine;
using UnityEngine.UI;
using static InputUIManager;

public class UIInputPrompt : MonoBehaviour, IGameEventListener
{
    [Header("Components")]
    [SerializeField] private Image m_Icon;
    [SerializeField] private LocalisedText m_Label;

    [Header("Settings")]
    [SerializeField] private Buttons m_Button;
    [SerializeField] private string m_Text;

    protected void Start()
    {
        InputManager.Instance.RegisterListener(this);
    }
    protected void OnEnable()
    {
        Sync();
    }
    protected void OnDestroy()
    {
        InputManager.Instance.UnregisterListener(this);
    }

    public void Set(Buttons button, string text)
    {
        m_Button = button;
        m_Text = text;

        Sync();
    }

    // IGameEventListener Methods
    public void OnEventRaised(GameEvent raisedEvent)
    {
        Sync();
    }

    private void Sync()
    {
        if (m_Icon != null)
        {
            var sprite = GetButton(m_Button);
            m_Icon.sprite = sprite;
            // The icon object is hidden when no sprite is found for the button.
            m_Icon.gameObject.SetActive(sprite != null);
        }

        m_Label.Ref()?.SetText(m_Text);
    }
}
