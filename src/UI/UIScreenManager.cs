/*
 * Keeps a registry of panels by ID, a stack of screens and at most one dialog. Every show, close,
 * back and clear request goes through a queue of coroutine factories. The public methods only
 * validate arguments and enqueue. The Start loop runs each transition to completion before taking
 * the next, so panel hide and show animations from different requests never overlap. Focus moves
 * between the dialog, which takes precedence, and the top screen. The first instance to wake
 * becomes Instance, and it listens to input events to restore gamepad selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace UI
{
    public class UIScreenManager : MonoBehaviour, IGameEventListener
    {
        [SerializeField]
        private string m_FirstScreenID;

        /// <summary>
        /// Starts with an empty handler, so GoBack_Coroutine can invoke it without a null check.
        /// </summary>
        public event Action CannotGoBack = () => { };

        /// <summary>
        /// Set only by the first Awake while it is null, and cleared in OnDestroy only by that same
        /// instance.
        /// </summary>
        private static UIScreenManager ms_Instance;

        /// <summary>
        /// Keyed by panel ID; registering another panel with the same ID replaces the earlier one.
        /// </summary>
        private readonly Dictionary<string, UIBasePanel> m_AllPanels = new Dictionary<string, UIBasePanel>();
        /// <summary>
        /// The top is the current screen; screens below stay on the stack as back history, hidden
        /// while an exclusive screen is above them.
        /// </summary>
        private readonly Stack<UIScreen> m_Screens = new Stack<UIScreen>();
        /// <summary>
        /// Each entry creates its coroutine only when dequeued, so a transition sees the state left
        /// by the ones before it.
        /// </summary>
        private readonly Queue<Func<IEnumerator>> m_Transitions = new Queue<Func<IEnumerator>>();

        /// <summary>
        /// Null when no dialog is open; only one dialog is tracked at a time.
        /// </summary>
        private UIDialog m_Dialog;

        /// <inheritdoc/>
        protected void Awake()
        {
            if (ms_Instance == null)
            {
                ms_Instance = this;
            }
        }

        protected IEnumerator Start()
        {
            // Waits one frame, so the first screen is looked up by ID a frame after this Start
            // rather than during it.
            yield return null;

            if (!string.IsNullOrWhiteSpace(m_FirstScreenID))
            {
                ShowScreen(m_FirstScreenID);
            }

            // Nested yield return runs a whole transition before the loop continues. The loop
            // yields a frame only when the queue is empty, so queued transitions can follow each
            // other within a frame. Null entries are dropped without waiting.
            while (true)
            {
                if (m_Transitions.Any())
                {
                    var transition = m_Transitions.Dequeue();
                    if (transition != null)
                    {
                        yield return transition();
                    }
                }
                else
                {
                    yield return null;
                }
            }
        }

        /// <inheritdoc/>
        protected void OnEnable()
        {
            InputManager.Instance.RegisterListener(this);
        }

        /// <inheritdoc/>
        protected void OnDisable()
        {
            InputManager.Instance.UnregisterListener(this, false);
        }

        /// <inheritdoc/>
        protected void OnDestroy()
        {
            if (ms_Instance == this)
            {
                ms_Instance = null;
            }
        }

        /// <summary>
        /// The instance of the manager currently in use
        /// </summary>
        public static UIScreenManager Instance
        {
            get
            {
                return ms_Instance;
            }
        }

        /// <summary>
        /// Indicates that a previous screen can be returned to
        /// </summary>
        public bool CanGoBack
        {
            get
            {
                // False when nothing has focus; with a dialog open, the dialog's answer is used
                // instead of the screen's.
                if (CurrentFocus.Ref()?.CanGoBack ?? false)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// The current top-level screen
        /// </summary>
        public UIScreen CurrentScreen
        {
            get
            {
                // Null when the stack is empty.
                return m_Screens.Any() ? m_Screens.Peek() : null;
            }
        }

        /// <summary>
        /// The current top-level dialog
        /// </summary>
        public UIDialog CurrentDialog
        {
            get
            {
                return m_Dialog;
            }
        }

        /// <summary>
        /// The current top-level screen or dialog
        /// </summary>
        public UIBasePanel CurrentFocus
        {
            get
            {
                if (m_Dialog != null)
                {
                    return m_Dialog;
                }

                return CurrentScreen;
            }
        }

        /// <summary>
        /// All open screens
        /// </summary>
        public IEnumerable<UIScreen> AllOpenScreens
        {
            get
            {
                // Exposes the live stack, enumerated from the top down; it changes whenever a
                // transition pushes or pops.
                return m_Screens;
            }
        }

        /// <summary>
        /// All registered panels (screens or dialogs)
        /// </summary>
        public IEnumerable<UIBasePanel> AllPanels
        {
            get
            {
                return m_AllPanels.Values;
            }
        }

        /// <summary>
        /// Find a screen by ID
        /// </summary>
        public UIScreen GetScreenByID(string screenID)
        {
            // An unknown ID, or an ID that belongs to a dialog, gives null.
            m_AllPanels.TryGetValue(screenID, out var panel);
            return panel as UIScreen;
        }

        /// <summary>
        /// Find a dialog by ID
        /// </summary>
        public UIDialog GetDialogByID(string dialogID)
        {
            m_AllPanels.TryGetValue(dialogID, out var panel);
            return panel as UIDialog;
        }

        public void RegisterPanel(UIBasePanel panel)
        {
            if (panel == null)
            {
                return;
            }
            // Overwrites any panel already stored under this ID.
            m_AllPanels[panel.ID] = panel;
        }

        public void UnregisterPanel(UIBasePanel panel)
        {
            if (panel == null)
            {
                return;
            }

            if (m_AllPanels.ContainsKey(panel.ID))
            {
                m_AllPanels.Remove(panel.ID);
            }

            // After removal, the panel is closed only if it is the open dialog or the top screen.
            // A screen deeper in the stack stays there.
            if (panel == CurrentDialog)
            {
                CloseDialog();
            }
            else if (panel == CurrentScreen)
            {
                CloseScreen(panel as UIScreen);
            }
        }

        public void GoBack()
        {
            // Only queues the request; whether going back is possible is decided when the
            // transition runs.
            m_Transitions.Enqueue(GoBack_Coroutine);
        }

        public void Clear()
        {
            m_Transitions.Enqueue(Clear_Coroutine);
        }

        /// <summary>
        /// Returns true once the request is queued, not once the screen is shown.
        /// </summary>
        public bool ShowScreen(string screenID, bool canGoBack = true)
        {
            var screen = GetScreenByID(screenID);
            if (screen == null)
            {
                LogError($"ShowScreen: Unable to find screen: {screenID}");
                return false;
            }
            ShowScreen(screen, canGoBack);
            return true;
        }

        public void ShowScreen(UIScreen screen, bool canGoBack = true)
        {
            if (screen == null)
            {
                LogError("ShowScreen: Screen is null", this);
                return;
            }

            // The lambda captures screen and canGoBack for when the transition runs.
            m_Transitions.Enqueue(() => ShowScreen_Coroutine(screen, canGoBack));
        }

        public void CloseScreen(string screenID)
        {
            var screen = GetScreenByID(screenID);
            if (screen == null)
            {
                LogError($"CloseScreen: Unable to find screen: {screenID}");
                return;
            }

            CloseScreen(screen);
        }

        public void CloseScreen(UIScreen screen)
        {
            if (screen == null)
            {
                LogError("CloseScreen: Screen is null", this);
                return;
            }

            // IsShown is checked at request time, so a screen shown by a still-queued transition
            // is ignored here.
            if (!screen.IsShown)
            {
                return;
            }

            m_Transitions.Enqueue(() => CloseScreen_Coroutine(screen));
        }

        /// <summary>
        /// Unlike ShowScreen by ID, an unknown ID returns false without logging.
        /// </summary>
        public bool ShowDialog(string dialogID)
        {
            var dialog = GetDialogByID(dialogID);
            if (dialog != null)
            {
                ShowDialog(dialog);
                return true;
            }

            return false;
        }

        public void ShowDialog(UIDialog dialog)
        {
            if (dialog == null)
            {
                LogError("ShowDialog: Dialog is null", this);
                return;
            }

            m_Transitions.Enqueue(() => ShowDialog_Coroutine(dialog));
        }

        public void CloseDialog()
        {
            // Queued even with no dialog open; the coroutine then does nothing.
            m_Transitions.Enqueue(CloseDialog_Coroutine);
        }


        public void OnEventRaised(GameEvent raisedEvent)
        {
            var inputManager = InputManager.Instance;
            // Reacts only to events raised by the input manager while the gamepad scheme is
            // active. If nothing interactable is selected, the top screen, not the dialog, is
            // asked to select something.
            if (raisedEvent == inputManager && inputManager.ActiveScheme == InputManager.Scheme.Gamepad)
            {
                var selected = SelectionHelper.GetSelected();
                if (selected == null || !InteractableHelper.IsInteractable(selected))
                {
                    CurrentScreen.Ref()?.EnsureSelected();
                }
            }
        }

        private IEnumerator ShowScreen_Coroutine(UIScreen screen, bool canGoBack)
        {
            // Closing the dialog refocuses the top screen, which is then unfocused on the next
            // line.
            if (m_Dialog != null)
            {
                yield return CloseDialog_Coroutine();
            }

            CurrentFocus.Ref()?.Unfocus();

            // An exclusive screen hides every screen on the stack, one at a time, waiting for each
            // animation.
            if (screen.IsExclusive)
            {
                foreach (var oldScreen in m_Screens)
                {
                    oldScreen.Hide();

                    while (oldScreen != null && oldScreen.IsTransitioning)
                    {
                        yield return null;
                    }
                }
            }

            // Without back history the stack is emptied but the dropped screens are not hidden
            // here. For example, with a non-exclusive C over stack A, B, the stack becomes just C
            // while A and B keep showing.
            if (!canGoBack)
            {
                m_Screens.Clear();
            }
            // Pushed before Show, so CurrentScreen already returns it during its animation.
            m_Screens.Push(screen);

            screen.Show();

            while (screen != null && screen.IsTransitioning)
            {
                yield return null;
            }
        }

        private IEnumerator CloseScreen_Coroutine(UIScreen screen)
        {
            // A screen not on the stack is ignored.
            if (m_Screens.Contains(screen))
            {
                if (m_Dialog != null)
                {
                    yield return CloseDialog_Coroutine();
                }

                // close screens until we close the target screen
                while (CurrentScreen != screen)
                {
                    // Pops and hides each screen above the target, waiting for each. With the
                    // stack D, C, B, A from the top, closing B hides D and then C before B.
                    var oldScreen = m_Screens.Pop();
                    if (oldScreen != null)
                    {
                        oldScreen.Unfocus();
                        oldScreen.Hide();
                        while (oldScreen != null && oldScreen.IsTransitioning)
                        {
                            yield return null;
                        }
                    }
                }

                // Removes the target itself, which is now on top.
                m_Screens.Pop();

                // close the target screen
                if (screen != null)
                {
                    screen.Unfocus();
                    screen.Hide();
                    while (screen != null && screen.IsTransitioning)
                    {
                        yield return null;
                    }
                }

                // open any exclusive screens below the target screen
                if (screen != null && screen.IsExclusive)
                {
                    // Screens left below are shown again from the top down, waiting for each.
                    foreach (var oldScreen in m_Screens)
                    {
                        oldScreen.Show();
                        while (oldScreen != null && oldScreen.IsTransitioning)
                        {
                            yield return null;
                        }
                    }
                }

                // focus the next screen
                CurrentScreen.Ref()?.Focus();
            }
        }

        private IEnumerator ShowDialog_Coroutine(UIDialog dialog)
        {
            // The old dialog is unfocused before it closes. CloseDialog_Coroutine then focuses the
            // top screen before the new dialog is stored.
            CurrentFocus.Ref()?.Unfocus();

            if (m_Dialog != null)
            {
                yield return CloseDialog_Coroutine();
            }

            // Stored before Show, so CurrentFocus is the new dialog during its animation.
            m_Dialog = dialog;

            dialog.Show();

            while (dialog != null && dialog.IsTransitioning)
            {
                yield return null;
            }
        }

        private IEnumerator CloseDialog_Coroutine()
        {
            if (m_Dialog != null)
            {
                m_Dialog.Ref()?.Hide();
                // m_Dialog is cleared only after the hide animation, so CurrentFocus stays on the
                // dialog until then.
                while (m_Dialog != null && m_Dialog.IsTransitioning)
                {
                    yield return null;
                }

                m_Dialog = null;

                // With the dialog cleared, this focuses the top screen.
                CurrentFocus.Ref()?.Focus();
            }
        }

        private IEnumerator GoBack_Coroutine()
        {
            // Each call goes back one step: an open dialog is closed and no screen is popped.
            if (CanGoBack)
            {
                if (m_Dialog != null)
                {
                    yield return CloseDialog_Coroutine();
                }
                else if (m_Screens.Any())
                {
                    var screen = m_Screens.Pop();
                    screen.Ref()?.Hide();
                    while (screen != null && screen.IsTransitioning)
                    {
                        yield return null;
                    }

                    // open any screens hidden beneath the exclusive screen
                    if (screen != null && screen.IsExclusive)
                    {
                        foreach (var oldScreen in m_Screens)
                        {
                            oldScreen.Show();
                            while (oldScreen != null && oldScreen.IsTransitioning)
                            {
                                yield return null;
                            }
                        }
                    }
                }

                CurrentScreen.Ref()?.Focus();
            }
            else
            {
                CannotGoBack();
            }
        }

        private IEnumerator Clear_Coroutine()
        {
            if (m_Dialog != null)
            {
                yield return CloseDialog_Coroutine();
            }

            if (m_Screens.Any())
            {
                // Only the top screen is hidden; lower screens are dropped from the stack without
                // Hide.
                var screen = m_Screens.Peek();
                screen.Ref()?.Hide();
                while (screen != null && screen.IsTransitioning)
                {
                    yield return null;
                }
            }

            m_Screens.Clear();
        }

        /// <inheritdoc cref="Debug.Log(object, UnityEngine.Object)"/>
        [Conditional("LOGGING")]
        private static void Log(string text, UnityEngine.Object context = null)
        {
            // Because of Conditional, calls to this method, including their argument evaluation,
            // are removed unless LOGGING is defined.
            Debug.Log("[UIScreenManager] " + text, context);
        }

        /// <inheritdoc cref="Debug.Log(object, UnityEngine.Object)"/>
        [Conditional("VERBOSE")]
        private static void LogVerbose(string text, UnityEngine.Object context = null)
        {
            // Calls are removed unless VERBOSE is defined.
            Debug.Log("[UIScreenManager] " + text, context);
        }

        /// <inheritdoc cref="Debug.LogError(object, UnityEngine.Object)"/>
        private static void LogError(string text, UnityEngine.Object context = null)
        {
            // Not conditional, so errors are always logged.
            Debug.LogError("[UIScreenManager] " + text, context);
        }
    }
}
