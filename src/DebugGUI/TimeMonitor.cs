/*
 * Draws a row of toggle buttons that set Unity's global time scale to pause, slow, normal or fast
 * presets, with the game time in the title and the current scale at the end of the row. A button
 * shows as on when the current scale approximately equals its preset, and pressing an active
 * button switches between pause and 1x.
 */
using UnityEngine;

namespace DebugGUI
{
    public class TimeMonitor : BaseMonitor
    {
        #region Constants

        private static readonly float[] ms_SlowTimeScales = new float[] { 0.10f, 0.25f, 0.50f };
        private static readonly float[] ms_FastTimeScales = new float[] { 2f, 4f, 8f, 16f };

        #endregion

        #region BaseMonitor

        public override string Title => "Time";

        public override void Draw(DebugGUI.States guiState)
        {
            TitleRow($"{Title}  ({Time.time:0.00})");

            BeginRow();

            DrawButton("Pause", 0.0f);
            LabelText("|");
            foreach (float timeScale in ms_SlowTimeScales)
            {
                DrawButton($"{timeScale:0.00}x", timeScale);
            }
            LabelText("|");
            DrawButton("1x", 1.0f);
            LabelText("|");
            foreach (float timeScale in ms_FastTimeScales)
            {
                DrawButton($"{timeScale:0}x", timeScale);
            }
            LabelText($"{Time.timeScale:0.00}");

            EndRow();
        }

        #endregion

        void DrawButton(string label, float timeScale)
        {
            ToggleButton(label,
                isOn: Mathf.Approximately(Time.timeScale, timeScale),
                width: null,
                () => SetTimeScale(timeScale));
        }

        /// <summary>
        /// Clicking the preset that is already active pauses the game, except Pause itself, which
        /// resumes at 1x; e.g. at 4x, pressing 4x sets 0, and at 0, pressing Pause sets 1.
        /// </summary>
        void SetTimeScale(float timeScale)
        {
            if (!Mathf.Approximately(timeScale, Time.timeScale))
            {
                Time.timeScale = timeScale;
            }
            else
            {
                Time.timeScale = Mathf.Approximately(timeScale, 0.0f) ? 1f : 0f;
            }
        }
    }
}
