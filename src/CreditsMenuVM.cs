/*
 * Runs a credits screen that waits until the player leaves, then closes it. There are three ways
 * to leave: the Submit action, the continue button, or the crawl finishing. Each of them only sets
 * m_IsExiting, and Credits_Coroutine checks that flag once per frame. Each time the screen gains
 * focus, the UI action map and Submit handler are hooked up and the coroutine restarts; losing
 * focus unhooks the input. When m_IsEndGame is set, closing also waits two seconds, resets the
 * save and loads the title scene.
 */
using System.Collections;
using UI;
using UnityEngine;
using UnityEngine.InputSystem;

public class CreditsMenuVM : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private UIScreen m_Screen;
    [SerializeField] bool m_IsEndGame;

    [Header("Components")]
    [SerializeField] CreditsCrawl m_CreditsCrawl;
    [SerializeField] UIButton m_ContinueButton;

    private Coroutine m_Coroutine;
    private bool m_IsExiting;

    protected void Awake()
    {
        if(m_Screen != null)
        {
            m_Screen.IsShownChanged += Screen_ShownChanged;
            m_Screen.IsFocusedChanged += Screen_FocusChanged;
        }
    }

    protected void Start()
    {
        m_ContinueButton.Ref()?.Clicked.AddListener(ContinueButton_Clicked);
        m_CreditsCrawl.Completed += CreditsCrawl_Completed;
    }

    private IEnumerator Credits_Coroutine()
    {
        // The flag is reset at the start, so a restarted run waits again even if an earlier run
        // left it set.
        m_IsExiting = false;

        while(!m_IsExiting)
        {
            yield return null;
        }

        if (m_IsEndGame)
        {
            UIScreenManager.Instance.CloseScreen(m_Screen);

            // The save is reset and the title loaded only after this wait, which starts once the
            // close has been requested.
            yield return new WaitForSeconds(2f);
            Save.SaveManager.Instance.ResetGame();
            Scenes.SceneLoadManager.Instance.LoadTitle();
        }
        else
        {
            UIScreenManager.Instance.CloseScreen(m_Screen);
        }
    }

    private void Screen_ShownChanged(UIBasePanel dialog, bool isShown)
    {

    }

    private void Screen_FocusChanged(UIBasePanel dialog, bool isFocused)
    {
        if (isFocused)
        {
            SelectionHelper.SetSelected(m_ContinueButton.Ref()?.gameObject, false);
            InputManager.Instance.RegisterActionMap(InputManager.Instance.MiscInputActions.UI);
            InputManager.Instance.MiscInputActions.UI.Submit.performed += InputManager_Submit;
            // Any earlier run is stopped first, so a repeated focus never leaves two coroutines
            // polling the same flag.
            if (m_Coroutine != null)
            {
                StopCoroutine(m_Coroutine);
                m_Coroutine = null;
            }
            m_Coroutine = StartCoroutine(Credits_Coroutine());
        }
        else
        {
            InputManager.Instance.MiscInputActions.UI.Submit.performed -= InputManager_Submit;
            InputManager.Instance.UnregisterActionMap(InputManager.Instance.MiscInputActions.UI);
        }
    }

    private void InputManager_Submit(InputAction.CallbackContext obj)
    {
        m_IsExiting = true;
        // Submit and the button also tell the crawl to exit; the crawl's own Completed handler
        // only sets the flag.
        m_CreditsCrawl.Exit();
    }

    private void ContinueButton_Clicked()
    {
        m_IsExiting = true;
        m_CreditsCrawl.Exit();
    }

    private void CreditsCrawl_Completed()
    {
        m_IsExiting = true;
    }
}
