/*
 * Shows a localised instruction for the active input scheme inside a container. It picks the text
 * when enabled and again each time the input manager raises an event to this listener, and it
 * hides the container when there is no text to show.
 */
using System;
using Fentafen.Localisation;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class InputInstructionUI : MonoBehaviour, IGameEventListener
{
    [SerializeField] [Header("Instruction")]
    private StringRef mouse;
    [SerializeField] private StringRef touch;
    [SerializeField] private StringRef gamepad;

    [SerializeField] [Header("References")]
    private GameObject container;
    [SerializeField] private TMP_Text text;
    [SerializeField] private LocalisedText localisedText;

    private void OnEnable()
    {
        InputManager.Instance.RegisterListener(this);
        RefreshInstruction();
    }

    private void RefreshInstruction()
    {
        // The gamepad case also assigns the shared icon sprite asset so inline button glyphs can
        // render. A scheme not listed here throws.
        switch (InputManager.Instance.ActiveScheme)
        {
            case InputManager.Scheme.Gamepad:
                localisedText.SetText(gamepad);
                text.spriteAsset = InputUIManager.instance.tmpIcons;
                break;
            case InputManager.Scheme.Mobile:
                localisedText.SetText(touch);
                break;
            case InputManager.Scheme.MouseAndKeyboard:
                localisedText.SetText(mouse);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        
        // Visibility follows the text component after SetText, so a scheme whose instruction is
        // empty hides the container.
        container.SetActive(!string.IsNullOrEmpty(text.text));
    }

    private void OnDisable()
    {
        InputManager.Instance.UnregisterListener(this);
        // Disabling also hides the container, so nothing stays on screen after this component turns
        // off.
        container.SetActive(false);
    }

    public void OnEventRaised(GameEvent raisedEvent) => RefreshInstruction();
}
