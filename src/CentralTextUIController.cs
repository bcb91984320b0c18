/*
 * Shows a localised central message whenever a StringVar changes, and hides its container when the
 * message is null or empty. It registers as a listener on enable and unregisters on disable. On
 * enable it also refreshes at once, so a message set while it was disabled is still shown.
 */
using Fentafen.Localisation;
using TMPro;
using UnityEngine;

public class CentralTextUIController : MonoBehaviour, IGameEventListener
{
    [SerializeField]
    private StringVar message;

    [SerializeField]
    private GameObject container;

    [SerializeField]
    private TMP_Text text;

    [SerializeField]
    private LocalisedText localisedText;

    void OnEnable()
    {
        message.RegisterListener(this);
        UpdateCentralText();
    }

    void OnDisable()
    {
        message.UnregisterListener(this, ignoreWarning: false);
    }

    public void OnEventRaised(GameEvent raisedEvent)
    {
        UpdateCentralText();
    }

    private void UpdateCentralText()
    {
        if (string.IsNullOrEmpty(message.value)) { container.SetActive(false); return; }
        localisedText.SetText(message.value);
        container.SetActive(true);
    }
}
