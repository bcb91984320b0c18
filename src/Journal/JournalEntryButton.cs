using Fentafen.Localisation;
using UI;
using UnityEngine;

namespace Journal
{
	/// <summary>
	/// Represents a journal entry on the left panel.
	/// </summary>
	public class JournalEntryButton : MonoBehaviour
	{
		[SerializeField]
		private LocalisedText m_LocalisedText;

		[SerializeField]
		private UIToggleable m_Toggleable;

		private JournalEntry m_Entry;

		/// <summary>
		/// The entry this button represents.
		/// </summary>
		public JournalEntry Entry
        {
			get => m_Entry;
        }

		/// <summary>
		/// The toggle state of this button.
		/// </summary>
		public UIToggleable Toggleable
		{
			get => m_Toggleable;
		}

		/// <summary>
		/// Sets the entry this button represents.
		/// </summary>
		/// <param name="entry">The entry this button should represent.</param>
		public void SetEntry(JournalEntry entry)
        {
			m_Entry = entry;
			// The title is a localisation key, so it is passed to LocalisedText rather than shown
			// as is.
			m_LocalisedText?.SetText(entry.TitleID);
        }
	}
}
