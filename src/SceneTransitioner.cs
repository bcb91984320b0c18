/*
 * Holds a scene-transition screen until Continue is pressed, then loads the next scene. The action
 * map is registered only while the component is enabled. The Continue handler is attached waitTime
 * seconds after Start, so earlier presses do nothing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

public class SceneTransitioner : MonoBehaviour
{
    [SerializeField]
    private MapLocation mapLocation;

    [SerializeField]
    private int visitID;

    [SerializeField]
    private string sceneID;

    [SerializeField, Min(0f)]
    private float waitTime = 2f;

    protected IEnumerator Start()
    {
        yield return new WaitForSeconds(waitTime);
        InputManager.Instance.MiscInputActions.SceneTransition.Continue.performed += InputActions_Continue;
    }

    protected void OnDestroy()
    {
        // Removing a handler that was never attached has no effect, so destroying the object
        // before the delay ends is harmless.
        InputManager.Instance.MiscInputActions.SceneTransition.Continue.performed -= InputActions_Continue;
    }

    protected void OnEnable()
    {
        InputManager.Instance.RegisterActionMap(InputManager.Instance.MiscInputActions.SceneTransition);
    }

    protected void OnDisable()
    {
        InputManager.Instance.UnregisterActionMap(InputManager.Instance.MiscInputActions.SceneTransition);
    }

    private void InputActions_Continue(InputAction.CallbackContext context)
    {
        string sceneName = sceneID;
        // An assigned mapLocation always overrides sceneID; if the resolved name is blank, nothing
        // is loaded.
        if (mapLocation != null)
            sceneName = mapLocation.GetMainScene(visitID);

        if (!string.IsNullOrWhiteSpace(sceneName))
            Scenes.SceneLoadManager.Instance.LoadScene(sceneName);
    }
}
