/*
 * On the mobile scheme, spawns the touch-response UI prefab at the pointer position each time a
 * press starts and parents it under this object. The input actions are created only in Awake, so
 * when the component is disabled there or another scheme is active, inputActions stays null and
 * OnEnable and OnDisable do nothing.
 */
using UnityEngine;
using UnityEngine.InputSystem;

#pragma warning disable 0649
public class TouchResponseAct : MonoBehaviour
{
    [InspectorText("This should be disabled on the TouchResponseUI prefab whenever they're instantiated." +
        "\nIt should only be enabled on the TouchResponse manager object.", InspectorText.MessageType.Warning)]
    [SerializeField] private GameObject touchResponseUI;

    // Debug.
    [SerializeField] private bool debugEnableOnPC = false;

    private MiscInputActions inputActions;

    private void Awake()
    {
        // Awake runs once, so a component disabled at this point never creates its actions, even
        // if enabled later.
        if (!enabled)
            return;

        if (InputManager.Instance.ActiveScheme != InputManager.Scheme.Mobile)
            return;

        inputActions = new MiscInputActions();

        inputActions.TouchResponse.PointerPress.started += _ =>
        {
            ShowTouchResponse(inputActions.TouchResponse.PointerInteraction.ReadValue<Vector2>());
        };
    }

    private void OnEnable()
    {
        inputActions?.TouchResponse.Enable();
    }

    private void OnDisable()
    {
        inputActions?.TouchResponse.Disable();
    }

    private void ShowTouchResponse(Vector3 position)
    {
        var obj = Instantiate(touchResponseUI).GetComponent<RectTransform>();
        obj.anchoredPosition = position;
        // The instance is positioned first and then parented under this object.
        obj.SetParent(transform);
    }

    // Called from the animation.
    public void AnimationFinished()
    {
        // Destroys the whole object this component sits on.
        Destroy(gameObject);
    }
}
