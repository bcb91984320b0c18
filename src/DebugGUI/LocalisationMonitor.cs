/*
 * Lists None and the manager's supported languages as toggle buttons and sets the one pressed. The
 * list is built in OnEnable, so only None appears if no manager existed then.
 */
using System.Collections.Generic;
using Fentafen.Localisation;

namespace DebugGUI
{
    public class LocalisationMonitor : BaseMonitor
    {
        readonly List<Languages> m_Languages = new List<Languages>();

        protected void OnEnable()
        {
            m_Languages.Clear();
            m_Languages.Add(Languages.None);

            var manager = LocalisationManager.Instance;
            if (manager != null)
            {
                m_Languages.AddRange(manager.SupportedLanguages);
            }
        }

        public override string Title => "Localisation";

        public override bool IsExclusive => true;

        public override void Draw(DebugGUI.States guiState)
        {
            TitleRow(Title);

            var localisation = LocalisationManager.Instance;

            if (localisation != null)
            {
                BeginRow();
                foreach (var language in m_Languages)
                {
                    // The selected button is the one equal to the manager's current language.
                    var isSelected = language == localisation.Language;
                    // Each lambda captures that iteration's variable, so every button sets its own
                    // language.
                    ToggleButton($"{language}", isSelected, onPress: () => { localisation.SetLanguage(language); });
                }

                EndRow();
            }
            else
            {
                LabelRow(Error("No Localisation Manager"));
            }
        }
    }
}
