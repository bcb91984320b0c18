/*
 * Draws a debug readout of UI state. It shows the selected object, whether the pointer is over a
 * UI object and what a raycast at the mouse hits, and, when a UIScreenManager instance exists, its
 * open screen stack, current dialog, focus and whether it can go back. Missing objects are shown
 * as placeholder names, so the readout still draws when they are absent.
 */
using System.Collections.Generic;
using System.Linq;
using UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace DebugGUI
{
    public class UIMonitor : BaseMinimalMonitor
    {
        #region Constants

        /// <summary>
        /// Reused across frames so no new list is allocated; it is refilled only while the pointer
        /// is over a game object.
        /// </summary>
        private readonly List<RaycastResult> m_RaycastResults = new List<RaycastResult>();

        #endregion

        #region BaseMonitor

        public override string Title => "UI";

        public override void Draw(DebugGUI.States guiState)
        {
            TitleRow(Title);

            //
            // Raycast
            //

            string selectedName = SelectionHelper.GetSelected().Ref()?.name ?? "[None]";

            // A missing EventSystem counts as not over any object.
            bool isPointerOverGameObject = (EventSystem.current.Ref()?.IsPointerOverGameObject()).GetValueOrDefault();
            if (isPointerOverGameObject)
            {
                GetEventSystemRaycastResults();
            }
            // Gives the hit count and then the names, e.g. "2: Button, Panel".
            string overNames = isPointerOverGameObject ? $"{m_RaycastResults.Count}: " + string.Join(", ", m_RaycastResults.Select(r => {
                return r.gameObject.name;
            })) : "[none]";

            BeginRow();
            LabelText("Selected: " + Bold(selectedName));
            EndRow();
            LabelRow("Over: " + Bold(isPointerOverGameObject.ToString()) + " | " + overNames);
            LabelRow("");

            //
            // Screens
            //

            if (UIScreenManager.Instance is var uiScreenManager && uiScreenManager != null)
            {
                var screens = uiScreenManager.AllOpenScreens.ToArray();
                string screenNames = string.Join(" > ", screens.Select(s => s.Ref()?.name ?? "[NULL]"));
                string dialogName = uiScreenManager.CurrentDialog.Ref()?.name ?? "[None]";
                string focusName = uiScreenManager.CurrentFocus.Ref()?.name ?? "[None]";

                LabelRow("Screens: " + Bold(screens.Length.ToString()) + ": " + Bold(screenNames));
                LabelRow("Dialog: " + Bold(dialogName));
                LabelRow("Focus: " + Bold(focusName));
                LabelRow("CanGoBack: " + Bold(uiScreenManager.CanGoBack.ToString()));
            }
            else
            {
                LabelRow("No UIScreenManager found");
            }
        }

        #endregion

        /// <summary>
        /// Clears the list first so hits from earlier frames do not pile up, then raycasts through
        /// every raycaster of the current EventSystem at the mouse position.
        /// </summary>
        private void GetEventSystemRaycastResults()
        {
            m_RaycastResults.Clear();

            PointerEventData eventData = new PointerEventData(EventSystem.current);
            eventData.position = Mouse.current.position.ReadValue();

            EventSystem.current.RaycastAll(eventData, m_RaycastResults);
        }
    }
}
