/*
 * Sets this TMP text's sprite asset to InputUIManager's current icon set when the object is
 * enabled and whenever InputManager notifies its listeners.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class SetTmpIconsForInputDevice : MonoBehaviour, IGameEventListener
{
    private void OnEnable()
    {
        // Updating before registering makes the icons correct at once, without waiting for the
        // next notification.
        UpdateIcons();
        InputManager.Instance.RegisterListener(this);
    }

    private void OnDisable()
    {
        InputManager.Instance.UnregisterListener(this, false);
    }

    public void OnEventRaised(GameEvent raisedEvent)
    {
        UpdateIcons();
    }

    private void UpdateIcons()
    {
        // The component is fetched on every update rather than cached.
        GetComponent<TMP_Text>().spriteAsset = InputUIManager.instance.tmpIcons;
    }
}
