/*
 * Picks one of three inspector strings for the required TMP text by the scheme InputManager
 * reports at enable time; later scheme changes are not picked up until the component is enabled
 * again.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TMP_Text))]
public class InputDependentText : MonoBehaviour
{
    [SerializeField] private bool autoSizeContainer = true;
    [SerializeField] private string gamepadText;
    [SerializeField] private string mobileText;
    [SerializeField] private string mouseKeyboardText;

    private void OnEnable()
    {
        TMP_Text text = GetComponent<TMP_Text>();

        switch (InputManager.Instance.ActiveScheme)
        {
            case InputManager.Scheme.Gamepad:
                text.text = gamepadText;
                // Only the gamepad case swaps the sprite asset; the other cases keep whatever
                // asset the text already had.
                text.spriteAsset = InputUIManager.instance.tmpIcons;
                break;
            case InputManager.Scheme.Mobile:
                text.text = mobileText;
                break;
            case InputManager.Scheme.MouseAndKeyboard:
                text.text = mouseKeyboardText;
                break;
        }

        if (autoSizeContainer)
            text.autoSizeTextContainer = true;
    }
}
