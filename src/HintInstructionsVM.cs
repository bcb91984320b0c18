/*
 * Shows a hint's title and description and plays the next-page animation on each enable. It also
 * lets the vertical axis of the UI Navigate action scroll the description. With no state both
 * texts are hidden. With a state, the title is always shown and the description only when it has
 * non-whitespace text.
 */
using Fentafen.Localisation;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class HintInstructionsVM : MonoBehaviour
{
    [Header("Components")]
    [SerializeField] private LocalisedText m_Title;
    [SerializeField] private LocalisedText m_Description;
    [SerializeField] private ScrollRect m_ScrollView;

    [Header("Animations")]
    [SerializeField] private UIAnimations m_Animations;
    [SerializeField] private string m_NextPageAnimID = "NextPage";

    private HintUIState m_State;

    protected void OnEnable()
    {
        Sync();

        m_Animations.Ref()?.PlayAction(m_NextPageAnimID);
    }

    protected void Update()
    {
        var moveStick = InputManager.Instance.MiscInputActions.UI.Navigate.ReadValue<Vector2>();

        // Stick values within 0.2 of centre are ignored as a dead zone.
        if(Mathf.Abs(moveStick.y) > 0.2f)
        {
            var height = m_Description.GetRT().rect.height;
            // The step is the viewport height divided by the description height. For example, 200
            // / 800 gives 0.25; times 3 at full stick, that moves 0.75 of the normalized range per
            // second. The unscaled delta keeps scrolling working when the time scale is zero.
            var step = m_ScrollView.GetRT().rect.height / height;
            
            m_ScrollView.verticalNormalizedPosition += step * Time.unscaledDeltaTime  * moveStick.y * 3f;
        }
    }

    public void SetState(HintUIState state)
    {
        m_State = state;
        Sync();
    }

    private void Sync()
    {
        if (m_State != null)
        {
            m_Title.Ref()?.SetText(m_State.Title);
            m_Title.Ref()?.gameObject.SetActive(true);

            m_Description.Ref()?.SetText(m_State.Description);
            m_Description.Ref()?.gameObject.SetActive(!string.IsNullOrWhiteSpace(m_State.Description));
        }
        else
        {
            m_Title.Ref()?.gameObject.SetActive(false);
            m_Description.Ref()?.gameObject.SetActive(false);
        }
    }
}
