/*
 * Draws an IMGUI debug overlay from the BaseMonitor components under this object, grouped by
 * alignment, and saves its visibility, scale and each monitor's active flag in PlayerPrefs.
 * OnEnable loads the saved state and subscribes to input actions. The show/hide action cycles
 * State, whose setter re-gathers the monitors and claims or releases the mouse cursor. Each OnGUI
 * pass scales the GUI matrix and lets every active monitor draw, and monitors call AddControl for
 * focusable controls so the Layout pass rebuilds the list that navigation moves a focus index
 * through. Submit sets a flag that the next Repaint pass hands to the focused control and then
 * clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DebugGUI
{
    public class DebugGUI : MonoBehaviour
    {
        /// <summary>
        /// Only Off hides the overlay; Minimal and All both count as visible.
        /// </summary>
        public bool IsVisible => m_State != States.Off;

        public IEnumerable<BaseMonitor> Monitors => m_Monitors;

        /// <summary>
        /// A copy of UIScale taken at the start of each OnGUI pass, so one pass uses one scale even
        /// if a button changes UIScale partway through it.
        /// </summary>
        public float Scale
        {
            get => m_Scale;
        }

        public float UIScale
        {
            get => m_UIScale;
            set
            {
                // Values below the 0.2 floor are raised to it, so 0.15 becomes 0.2. An unchanged
                // value skips the PlayerPrefs write.
                var clampedValue = Mathf.Max(m_MinUIScale, value);
                if (!Mathf.Approximately(clampedValue, m_UIScale))
                {
                    m_UIScale = clampedValue;
                    WriteState();
                }
            }
        }

        public enum States
        {
            Off = 0,
            Minimal,
            All
        }

        public States State
        {
            get => m_State;
            set
            {
                // Assigning the current state does nothing: there is no save, no monitor rescan
                // and no cursor change.
                if (m_State != value)
                {
                    m_State = value;
                    WriteState();
                    // Monitors are gathered again on every change, so children added since the
                    // last change are picked up here.
                    InitMonitors();

                    if (IsVisible)
                    {
                        // Reset selection
                        m_FocusedIndex = 0;

                        // Bring cursor in
                        InputManager.Instance.RegisterMouseVisibility(this, true);
                    }
                    else
                    {
                        // Allow cursor away
                        InputManager.Instance.UnregisterMouseVisibility(this);
                    }
                }
            }
        }

        /// <summary>
        /// Off goes straight to All. Cycling never reaches Minimal; only a direct State assignment
        /// does.
        /// </summary>
        public void CycleState()
        {
            switch (m_State)
            {
                case States.Off:
                    State = States.All;
                    break;

                case States.Minimal:
                case States.All:
                    State = States.Off;
                    break;
            }

            Debug.Log($"[DebugGUI] State = {m_State}");
        }

        /// <summary>
        /// Holds for one frame only, because the next Repaint pass copies it to m_BlockInput and
        /// clears it.
        /// </summary>
        public void SetWantsInput()
        {
            m_WantsInput = true;
        }

        /// <summary>
        /// Does nothing; only EndRow advances the row.
        /// </summary>
        public void BeginRow()
        {

        }

        /// <summary>
        /// Starts a new row and restarts button numbering, so the first control after two EndRow
        /// calls is named "2.0".
        /// </summary>
        public void EndRow()
        {
            m_LastControl.m_RowID++;
            m_LastControl.m_ButtonID = 0;
        }

        /// <summary>
        /// ReadState runs before the action maps are registered, so the saved state and its cursor
        /// request are applied first.
        /// </summary>
        protected void OnEnable()
        {
            ReadState();

            var inputManager = InputManager.Instance;
            var debugInput = inputManager.MiscInputActions.DebugGUI;
            var uiInput = inputManager.MiscInputActions.UI;

            inputManager.RegisterActionMap(debugInput.Get());
            inputManager.RegisterActionMap(uiInput.Get());
            debugInput.ShowHide.performed += Input_ShowHidePerformed;
            uiInput.Navigate.performed += Input_NavigatePerformed;
            uiInput.Navigate.canceled += Input_NavigateCancelled;
            uiInput.Submit.performed += Input_SubmitPerformed;
        }

        /// <summary>
        /// Undoes each registration and subscription made in OnEnable, so the handlers do not
        /// outlive the enabled component.
        /// </summary>
        protected void OnDisable()
        {
            var inputManager = InputManager.Instance;
            var debugInput = inputManager.MiscInputActions.DebugGUI;
            var uiInput = inputManager.MiscInputActions.UI;

            inputManager.UnregisterActionMap(debugInput.Get());
            inputManager.UnregisterActionMap(uiInput.Get());
            debugInput.ShowHide.performed -= Input_ShowHidePerformed;
            uiInput.Navigate.performed -= Input_NavigatePerformed;
            uiInput.Navigate.canceled -= Input_NavigateCancelled;
            uiInput.Submit.performed -= Input_SubmitPerformed;
        }

        protected void OnGUI()
        {
            // A submit made while hidden was meant for the game, not for a control.
            if (!IsVisible)
            {
                m_IsSubmitted = false;
                return;
            }

            // Controls are listed again on each Layout pass, and counted from the first on every
            // pass, so an index names the same control in both passes.
            if (Event.current.type == EventType.Layout)
            {
                m_Controls.Clear();
            }

            // The cursor restarts on every event pass, so AddControl numbers the controls
            // identically in Layout and Repaint.
            m_LastControl.m_RowID = 0;
            m_LastControl.m_ButtonID = 0;
            m_LastControl.m_Index = 0;

            GUI.skin = m_Skin;
            // With UIScale at 1.5, every GUI coordinate below is drawn 1.5 times larger.
            m_Scale = UIScale;
            GUI.matrix = Matrix4x4.Scale(new Vector3(m_Scale, m_Scale, 1.0f));

            // Alignments are drawn in the enum's declared order, each in its own area covering the
            // safe area.
            foreach (var align in Enum.GetValues(typeof(Alignments)).OfType<Alignments>())
            {
                Draw(align);
            }

            // An index one past the last control focuses nothing.
            GUI.FocusControl(m_Controls.ElementAtOrDefault(m_FocusedIndex).m_ControlID);

            // A submit is spent by the Repaint pass, and the mouse over a control there blocks the
            // game's input until the next Repaint.
            if (Event.current.type == EventType.Repaint)
            {
                m_IsSubmitted = false;
                m_BlockInput.value = m_WantsInput;
                m_WantsInput = false;
            }
        }

        private void Draw(Alignments alignment)
        {
            // Screen.safeArea has a bottom-left origin and GUI has a top-left one, so the top is
            // Screen.height minus safeArea.yMax. A height of 1080 and a safe area ending at 1000
            // give a top of 80.
            var screenRect = new Rect(Screen.safeArea.xMin, Screen.height - Screen.safeArea.yMax, Screen.safeArea.width, Screen.safeArea.height);

            // The size is divided by the scale because GUI.matrix multiplies it back. A 1920-wide
            // safe area at scale 2 becomes a 960-wide area that covers 1920 pixels.
            GUILayout.BeginArea(new Rect(screenRect.xMin, screenRect.yMin, screenRect.width / m_Scale, screenRect.height / m_Scale));
            GUILayout.BeginVertical();

            // Flexible space placed before the monitors pushes them to the bottom of the area.
            if (alignment == Alignments.BottomLeft || alignment == Alignments.BottomRight)
            {
                GUILayout.FlexibleSpace();
            }

            var monitors = m_MonitorsByAlignment[alignment];
            foreach (var monitor in monitors)
            {
                // Each monitor is guarded separately, so an exception in one is logged and the
                // remaining monitors still draw.
                try
                {
                    if (monitor.gameObject.activeInHierarchy)
                    {
                        // Sync runs once per frame, on the Layout pass, so a monitor refreshes its
                        // data before both passes draw it.
                        if (Event.current.type == EventType.Layout)
                        {
                            monitor.Sync(m_State);
                        }

                        // Visibility is checked on every pass, and 8 pixels of space follow each
                        // visible monitor.
                        if (monitor.GetIsVisible(m_State))
                        {
                            monitor.Draw(m_State);

                            GUILayout.Space(8);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }

            GUILayout.EndVertical();
            GUILayout.EndArea();
        }

        /// <summary>
        /// Call this once for each focusable control, in draw order. It returns true only on the
        /// Repaint pass after submit was pressed while this control's running index equals the
        /// focused index, so a press runs the control's handler once.
        /// </summary>
        public bool AddControl()
        {
            // Computed before the index advances, so it compares this control's own position.
            var hasFocus = m_IsSubmitted && Event.current.type == EventType.Repaint && m_LastControl.m_Index == m_FocusedIndex;

            // The name is set just before the control is drawn, so GUI.FocusControl in OnGUI can
            // find it as "row.button".
            GUI.SetNextControlName($"{m_LastControl.m_RowID}.{m_LastControl.m_ButtonID}");
            // Only the Layout pass records controls, because that is the pass on which OnGUI
            // cleared the list.
            if (Event.current.type == EventType.Layout)
            {
                var cs = new ControlState
                {
                    m_RowID = m_LastControl.m_RowID,
                    m_ButtonID = m_LastControl.m_ButtonID,
                    m_ControlID = $"{m_LastControl.m_RowID}.{m_LastControl.m_ButtonID}"
                };
                m_Controls.Add(cs);
            }

            m_LastControl.m_ButtonID++;
            m_LastControl.m_Index++;
            return hasFocus;
        }

        /// <summary>
        /// The position within the pass in progress: row and button build the control name, and
        /// index is the flat draw-order position matched against m_FocusedIndex.
        /// </summary>
        private class CursorState
        {
            public int m_RowID;
            public int m_ButtonID;
            public int m_Index;
        }

        /// <summary>
        /// One entry for each control recorded on the Layout pass; navigation reads its row number.
        /// </summary>
        private struct ControlState
        {
            public int m_RowID;
            public int m_ButtonID;
            public string m_ControlID;
        }

        private void Input_ShowHidePerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            CycleState();
        }

        private void Input_NavigatePerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            // Walks back from the focused index to the nearest control with button 0 in an earlier
            // row, which is the first control of the row just above. With none found it returns 0.
            int PrevRow(int focusedIndex, int rowID)
            {
                while (focusedIndex >= 0)
                {
                    if (m_Controls[focusedIndex].m_RowID < rowID && m_Controls[focusedIndex].m_ButtonID == 0)
                    {
                        return focusedIndex;
                    }

                    focusedIndex--;
                }

                return 0;
            }

            // Walks forward to the first control with a greater row, which is the start of the
            // next row. With none found it returns 0, moving focus to the first control.
            int NextRow(int focusedIndex, int rowID)
            {
                while (focusedIndex < m_Controls.Count)
                {
                    if (m_Controls[focusedIndex].m_RowID > rowID)
                    {
                        return focusedIndex;
                    }

                    focusedIndex++;
                }

                return 0;
            }

            // With no controls recorded there is nothing to move focus between.
            if (m_Controls.Count == 0)
            {
                return;
            }

            // An axis counts only beyond 0.5 in either direction, so a reading of (0.3, 0.8) gives
            // dx 0 and dy 1.
            var v2 = context.ReadValue<Vector2>();
            var left = v2.x < -0.5f;
            var right = v2.x > 0.5f;
            var up = v2.y < -0.5f;
            var down = v2.y > 0.5f;
            var dx = (left ? -1 : 0) + (right ? 1 : 0);
            var dy = (up ? -1 : 0) + (down ? 1 : 0);
            var input = new Vector2Int(dx, dy);
            // A held direction moves focus once and then again only after 0.5 seconds; a different
            // direction moves it at once.
            if (input != m_FocusInput || Time.time - m_FocusInputTime > 0.5f)
            {
                var state = m_Controls.ElementAtOrDefault(m_FocusedIndex);
                // Horizontal input wins over vertical. Left and right step through the flat list,
                // so they pass from the end of one row to the next.
                if (input.x < 0)
                {
                    m_FocusedIndex--;
                }
                else if (input.x > 0)
                {
                    m_FocusedIndex++;
                }
                else if (input.y > 0)
                {
                    m_FocusedIndex = PrevRow(m_FocusedIndex, state.m_RowID);
                }
                else if (input.y < 0)
                {
                    m_FocusedIndex = NextRow(m_FocusedIndex, state.m_RowID);
                }

                // Keeps the index within 0 to Count, which allows one position past the last
                // control.
                m_FocusedIndex = Mathf.Clamp(m_FocusedIndex, 0, m_Controls.Count);

                m_FocusInput = input;
                m_FocusInputTime = Time.time;
            }
        }

        /// <summary>
        /// float.MinValue makes the elapsed-time test pass, so the next press moves focus at once
        /// even in the same direction.
        /// </summary>
        private void Input_NavigateCancelled(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            m_FocusInput = Vector2Int.zero;
            m_FocusInputTime = float.MinValue;
        }

        private void Input_SubmitPerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            // Stays set until a Repaint pass: AddControl reports it to the focused control, then
            // OnGUI clears it.
            m_IsSubmitted = true;
        }

        [Serializable]
        private struct Scaling
        {
            public ScreenSize m_ScreenSize;
            public float m_Scale;
        }

        /// <summary>
        /// Picks the configured scale for the current screen size. When no entry matches,
        /// FirstOrDefault yields a struct with a null size and the scale becomes 1.0.
        /// </summary>
        private void InitScale()
        {
            if (m_Scalings != null)
            {
                var currentScreenSize = ScreenSizeManager.Instance.Ref()?.Current;
                var scaling = m_Scalings.FirstOrDefault(s => s.m_ScreenSize == currentScreenSize);
                m_UIScale = scaling.m_ScreenSize != null ? scaling.m_Scale : 1.0f;
            }
        }

        /// <summary>
        /// Rebuilds both collections from every BaseMonitor among the children, inactive ones
        /// included, and makes this instance each monitor's Owner.
        /// </summary>
        private void InitMonitors()
        {
            m_Monitors.Clear();
            m_MonitorsByAlignment.Clear();

            // Get alignments
            foreach (var align in Enum.GetValues(typeof(Alignments)).OfType<Alignments>())
            {
                // Every alignment gets a list in advance, so Draw can look up any alignment
                // without a missing key.
                m_MonitorsByAlignment[align] = new List<BaseMonitor>();
            }

            // Set monitors
            foreach (var monitor in GetComponentsInChildren<BaseMonitor>(true))
            {
                var align = monitor.Alignment;
                m_MonitorsByAlignment[align].Add(monitor);
                m_Monitors.Add(monitor);
                monitor.Owner = this;
            }
        }

        private void ReadState()
        {
            // A missing key yields 0, which is below the 0.2 floor and so sends the scale through
            // InitScale further down.
            m_UIScale = PlayerPrefs.GetFloat("DebugGUI.UIScale", 0);
            State = (States)PlayerPrefs.GetInt("DebugGUI.State", (int)States.Off);
            // The State setter does nothing when the saved state equals the current one, so the
            // monitors are gathered here, after it, before the loop below reads each one's saved
            // active flag.
            InitMonitors();

            foreach (var monitor in m_Monitors)
            {
                // Each key is "DebugGUI." plus the monitor's GameObject name. Monitors with no
                // saved key keep their scene active state.
                var key = "DebugGUI." + monitor.name;
                if (PlayerPrefs.HasKey(key))
                {
                    var active = PlayerPrefs.GetInt(key) != 0;
                    monitor.gameObject.SetActive(active);
                }
            }

            if (m_UIScale < m_MinUIScale)
            {
                InitScale();
            }
        }

        /// <summary>
        /// Saves the scale, the state and each monitor's own active flag (activeSelf, not
        /// activeInHierarchy).
        /// </summary>
        private void WriteState()
        {
            PlayerPrefs.SetFloat("DebugGUI.UIScale", m_UIScale);
            PlayerPrefs.SetInt("DebugGUI.State", (int)m_State);

            foreach (var monitor in m_Monitors)
            {
                PlayerPrefs.SetInt("DebugGUI." + monitor.name, monitor.gameObject.activeSelf ? 1 : 0);
            }
        }

        [SerializeField] States m_State = States.Off;
        [SerializeField] float m_UIScale = 1.0f;
        [SerializeField] GUISkin m_Skin;
        float m_Scale = 1.0f;
        float m_MinUIScale = 0.2f;
        [SerializeField] Scaling[] m_Scalings;

        [Space]
        [SerializeField] BoolVar m_BlockInput;

        readonly List<BaseMonitor> m_Monitors = new List<BaseMonitor>();
        readonly Dictionary<Alignments, List<BaseMonitor>> m_MonitorsByAlignment = new Dictionary<Alignments, List<BaseMonitor>>();

        readonly CursorState m_LastControl = new CursorState();
        /// <summary>
        /// Rebuilt in draw order on each Layout pass; its positions are the indices m_FocusedIndex
        /// refers to.
        /// </summary>
        readonly List<ControlState> m_Controls = new List<ControlState>();

        bool m_WantsInput;
        Vector2Int m_FocusInput;
        float m_FocusInputTime = float.MinValue;
        /// <summary>
        /// A flat index into m_Controls, reset to 0 whenever the overlay becomes visible.
        /// </summary>
        int m_FocusedIndex = 0;
        bool m_IsSubmitted;
    }
}
