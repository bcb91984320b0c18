/*
 * Shows one journal entry's title, subtitle, description and page label, or hides the panel and
 * clears them when given no entry. The title prefers the opponent's character name and the
 * subtitle the location's main name, each falling back to the entry's own TitleID or SubTitleID. A
 * set opponent therefore overrides any title ID, which is the reverse of JournalEntry.TitleID,
 * where the ID comes first.
 */
using Fentafen.Localisation;

using TMPro;
using UnityEngine;

namespace Journal
{
    public class JournalText : MonoBehaviour
    {
        [Header("Components")]
            [SerializeField]
            private CanvasGroup m_CanvasGroup = null;

            [SerializeField]
            private LocalisedText m_Title = null;

            [SerializeField]
            private LocalisedText m_SubTitle = null;

            [SerializeField]
            private LocalisedText m_Description = null;

            [SerializeField]
            private TMP_Text m_PageLabel = null;

        
        public void ShowEntry(JournalEntry entry, int pageID, int numPages)
        {
            if(entry != null)
            {
                if(m_CanvasGroup != null)
                {
                    m_CanvasGroup.alpha = 1;
                }

                m_Title.Ref()?.SetText(GetEntryTitle(entry));
                m_SubTitle.Ref()?.SetText(GetEntrySubTitle(entry));
                m_Description.Ref()?.SetText(entry.DescriptionID);
                // Numbers are shown as passed with no range check, e.g. pageID 2 and numPages 5
                // show "2/5".
                m_PageLabel.Ref()?.SetText($"{pageID}/{numPages}");
            }
            else
            {
                if(m_CanvasGroup != null)
                {
                    // Alpha 0 hides the page while its texts are cleared below.
                    m_CanvasGroup.alpha = 0;
                }

                m_Title.Ref()?.SetText(null);
                m_SubTitle.Ref()?.SetText(null);
                m_Description.Ref()?.SetText(null);
                m_PageLabel.Ref()?.SetText(string.Empty);
            }
        }

        private string GetEntryTitle(JournalEntry entry)
        {
            if(entry.Ref()?.Opponent != null)
            {
                return entry.Opponent.characterName;
            }
            else
            {
                return entry.Ref()?.TitleID;
            }
        }

        private string GetEntrySubTitle(JournalEntry entry)
        {
            if(entry.Ref()?.Location != null)
            {
                return entry.Location.MainName;
            }
            else
            {
                return entry.Ref()?.SubTitleID;
            }
        }
    }
}
