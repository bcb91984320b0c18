/*
 * Shows a smoothed frame rate, with toggles for a 60 FPS cap and for the vSync count.
 */
using UnityEngine;

namespace DebugGUI
{
    public class FPSMonitor : BaseMonitor
    {
        float m_Average = 0.0f;
        int m_Fps = 0;

        protected void Update()
        {
            // A moving average of unscaled frame time with weight 0.03, so time scale has no
            // effect. An average of 0.0167 s and a 0.0333 s frame give about 0.0172 s, or 58 FPS.
            m_Average += (Time.unscaledDeltaTime - m_Average) * 0.03f;
            m_Fps = (int)(1.0f / m_Average);
        }

        public override string Title => "FPS";

        public override void Draw(DebugGUI.States guiState)
        {
            TitleRow(Title);
            BeginRow();
            LabelText(Highlight(m_Fps.ToString()));
            var isLocked = Application.targetFrameRate > 0;
            // A press sets a positive target to 0 and otherwise sets 60; the lambda uses the value
            // read when the row was drawn.
            ToggleButton(isLocked ? "Locked" : "Unlocked", isLocked, onPress: () => { Application.targetFrameRate = isLocked ? 0 : 60; });
            // Each press steps vSyncCount through 0, 1 and 2, then back to 0.
            ToggleButton($"VSync: {QualitySettings.vSyncCount}", QualitySettings.vSyncCount > 0, onPress: () => { QualitySettings.vSyncCount = (QualitySettings.vSyncCount + 1) % 3; });
            EndRow();
        }
    }
}
