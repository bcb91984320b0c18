/*
 * Builds a credits list from a text asset and scrolls it upward by itself, with navigation input
 * or dragging able to take over. Start calls Sync once, which turns each line into an active copy
 * of one of four templates. Each OnEnable resets the flags, rewinds the view to the top and runs
 * Start_Coroutine, which replays the showable and sets m_IsScrolling after m_StartDuration
 * seconds. Update eases m_CurrentSpeed toward a target speed and moves the content by it. Once the
 * bottom is reached while scrolling, it waits m_EndDuration before Exit hides the view and raises
 * Completed.
 */
using System;
using System.Collections;
using Fentafen.Localisation;
using UnityEngine;
using UI;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class CreditsCrawl : MonoBehaviour {
    #region Public events

    /// <summary>
    /// Invoked when the credit scroll has reached its end and exited.
    /// </summary>
    public event Action Completed = () => { };

    #endregion

    /// <summary>
    /// How long to wait before start scrolling upwards.
    /// </summary>
    [Header("Settings")]
    [SerializeField]
    [Min(0)]
    private float m_StartDuration = 5.0f;

    /// <summary>
    /// How long to wait after the credit mark-out has reached max, but not exited.
    /// </summary>
    [SerializeField]
    [Min(0)]
    private float m_EndDuration = 5.0f;

    /// <summary>
    /// Units per second the content moves up while auto-scrolling; fifteen times this value is the
    /// limit for navigation and drag speed.
    /// </summary>
    [SerializeField]
    [Min(0)]
    private float m_Speed = 80.0f;

    [SerializeField]
    private TextAsset m_CreditsList = default;

    [Header("Components")]
    [SerializeField]
    private ScrollRect m_ScrollRect = default;
    [SerializeField]
    private RectTransform m_Content = default;
    [SerializeField]
    private CreditsItemVM m_TitleTemplate = default;
    [SerializeField]
    private CreditsItemVM m_HeaderTemplate = default;
    [SerializeField]
    private CreditsItemVM m_RoleTemplate = default;
    [SerializeField]
    private CreditsItemVM m_NameTemplate = default;
    [SerializeField]
    private UIDraggable m_IsDragging;
    [SerializeField]
    private UIShowable m_Showable = default;

    /// <summary>
    /// float.MaxValue means no end timer is running.
    /// </summary>
    private float m_EndTime = float.MaxValue;

    private bool m_IsScrolling = false;
    private bool m_IsAtEnd = false;
    private bool m_IsExiting = false;

    /// <summary>
    /// Signed speed in content units per second; positive moves the content up, toward the end of
    /// the list.
    /// </summary>
    private float m_CurrentSpeed = 0;

    private float m_NavigationSpeed = 0;
    private bool m_IsNavigating = false;

    /// <summary>
    /// Sync runs once per component lifetime, so re-enabling does not rebuild or duplicate the
    /// list.
    /// </summary>
    protected void Start() {
        Sync();
    }

    protected void OnEnable() {
        m_IsScrolling = false;
        m_IsAtEnd = false;
        m_IsExiting = false;

        m_EndTime = float.MaxValue;
        m_CurrentSpeed = 0;
        // A normalized y of 1 is the top of the list.
        m_ScrollRect.normalizedPosition = Vector2.one;

        StartCoroutine(Start_Coroutine());

        // Removed again in OnDisable so repeated enables do not stack handlers.
        InputManager.Instance.MiscInputActions.UI.Navigate.performed += Navigate_Performed;
    }

    protected void OnDisable() {
        InputManager.Instance.MiscInputActions.UI.Navigate.performed -= Navigate_Performed;
    }

    protected void Update() {
        float targetSpeed = m_IsScrolling ? m_Speed : 0;
        // The change rate grows with speed: from rest to 80 it changes by 100 per second, which
        // takes 0.8 s.
        float speedChangeRate = Mathf.Clamp(Mathf.Abs(m_CurrentSpeed), 100, 1000);
        bool isAtTop = m_ScrollRect.normalizedPosition.y >= 1;
        bool isAtBottom = m_ScrollRect.normalizedPosition.y <= 0;

        // Calculate target speed, taking into account navigation.
        if (m_IsNavigating) {
            // Full downward input gives -1 × 80 × 15 = -1200 units per second with the default
            // speed.
            targetSpeed = m_NavigationSpeed * m_Speed * 15;
            speedChangeRate = 1000;

            m_EndTime = float.MaxValue;
            m_IsAtEnd = false;
        }

        // If dragging, update the scroll speed.
        if (m_IsDragging.Ref()?.IsDragging ?? false) {
            m_CurrentSpeed = m_ScrollRect.Ref()?.velocity.y ?? 0;
            m_CurrentSpeed = Mathf.Clamp(m_CurrentSpeed, -m_Speed * 15, m_Speed * 15);
            
            m_EndTime = float.MaxValue;
            m_IsAtEnd = false;
            return;
        }

        m_Content.anchoredPosition += new Vector2(0, Time.deltaTime * m_CurrentSpeed);
        // Cleared so the ScrollRect's own inertia does not add to the manual movement.
        m_ScrollRect.velocity = Vector2.zero;

        // At either edge, drop any speed that would push further past that edge.
        if (isAtTop) {
            m_CurrentSpeed = Mathf.Max(0, m_CurrentSpeed);
        } else if (isAtBottom) {
            m_CurrentSpeed = Mathf.Min(0, m_CurrentSpeed);
        }

        m_CurrentSpeed = Mathf.MoveTowards(m_CurrentSpeed, targetSpeed, Time.deltaTime * speedChangeRate);

        // Only run timer if credits are scrolling (prevents ending when paused).
        if (m_IsScrolling) {
            // If was previously scrolling and reached the end, start timer.
            if (isAtBottom && !m_IsAtEnd) {
                // Start timer.
                m_EndTime = Time.time + m_EndDuration;
            }

            // Update whether it is at the end.
            m_IsAtEnd = isAtBottom;

            // If reached the end and time is up, exit the credits.
            if (Time.time > m_EndTime) {
                Exit();
            }
        }
    }

    /// <summary>
    /// m_IsExiting makes repeated calls start only one exit.
    /// </summary>
    public void Exit() {
        if (!m_IsExiting) {
            m_IsExiting = true;
            StartCoroutine(Exit_Coroutine());
        }
    }

    private void Navigate_Performed(InputAction.CallbackContext context) {
        var input = context.ReadValue<Vector2>();

        // Inputs inside ±0.2 count as released and stop navigation.
        if (input.y < -0.2f || input.y > 0.2f) {
            m_IsNavigating = true;
            m_NavigationSpeed = input.y;
        } else {
            m_IsNavigating = false;
        }
    }

    private void Sync() {
        if (m_Content != null && m_CreditsList != null) {
            var localiser = LocalisationManager.Instance;

            // StringSplitOptions.None keeps blank lines, so they become empty name entries.
            foreach (var str in m_CreditsList.text.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)) {
                var value = str.Trim();

                // The comment check uses the untrimmed line, so only lines whose very first
                // characters are // are skipped.
                if (str.StartsWith("//")) {
                    continue;
                }

                var source = m_NameTemplate;
                // "**" is tested before "*" because a title line also starts with "*"; "**Studio"
                // becomes a title reading "Studio".
                if (str.StartsWith("**")) {
                    source = m_TitleTemplate;
                    value = str.Substring(2);
                } else if (str.StartsWith("*")) {
                    source = m_HeaderTemplate;
                    value = str.Substring(1);
                } else if (str.StartsWith("!")) {
                    source = m_RoleTemplate;
                    value = str.Substring(1);
                }

                // A bracketed value such as "[KEY]" is a localisation key; the brackets are
                // removed and the text is replaced by GetText's third output.
                if (value.StartsWith("[") && value.EndsWith("]")) {
                    // Trim off the add [ and ] characters.
                    value = value.Substring(1, value.Length - 2);

                    string label;
                    localiser.GetText(value, out label, out value);
                }

                // Copies are added under the template's parent in file order and activated, so the
                // templates themselves can stay inactive.
                var newEntry = Instantiate(source, source.transform.parent, false);
                newEntry.name = str;
                newEntry.SetText(value);
                newEntry.gameObject.SetActive(true);
            }
        }
    }

    private IEnumerator Start_Coroutine() {
        if (m_Showable != null) {
            m_Showable.Hide(immediate: true);
            m_Showable.Show();
        }

        // Real time is used, so a paused or scaled timeScale does not stretch the delay.
        yield return new WaitForSecondsRealtime(m_StartDuration);
        m_IsScrolling = true;
    }

    /// <summary>
    /// With no showable, Completed is raised at once.
    /// </summary>
    private IEnumerator Exit_Coroutine() {
        if (m_Showable != null) {
            m_Showable.Hide();
            yield return new WaitForSecondsRealtime(m_Showable.HideDuration);
        }
        
        Completed();
    }
}
