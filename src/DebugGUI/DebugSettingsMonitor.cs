/*
 * Draws a UI scale row with preset buttons and steps of 0.1, all of which write through the
 * owner's UIScale setter.
 */
namespace DebugGUI
{
    public class DebugSettingsMonitor : BaseMonitor
    {
        public override string Title => "Settings";

        public override bool IsExclusive => true;

        public override void Draw(DebugGUI.States guiState)
        {
            TitleRow(Title);
            DrawScaleMenu();
        }

        private void DrawScaleMenu()
        {
            // Owner is set when the DebugGUI gathers its monitors; until then the row is skipped.
            if (Owner != null)
            {
                BeginRow();
                OutlinedText("UI Scale: ");
                Button("0.5x", onPress: () => { Owner.UIScale = 0.5f; });
                Button("0.75x", onPress: () => { Owner.UIScale = 0.75f; });
                Button("1x", onPress: () => { Owner.UIScale = 1.0f; });
                Button("1.5x", onPress: () => { Owner.UIScale = 1.5f; });
                Button("2x", onPress: () => { Owner.UIScale = 2.0f; });
                OutlinedText("  |  ");
                // Steps pass through the setter's 0.2 floor, so 0.25 minus 0.1 gives 0.2, not
                // 0.15.
                Button("-", onPress: () => { Owner.UIScale -= 0.1f; });
                // Shown with two decimals, so 1.1 reads "1.10".
                OutlinedText(string.Format("{0:0.00}", Owner.UIScale));
                Button("+", onPress: () => { Owner.UIScale += 0.1f; });
                EndRow();
            }
        }
    }
}
