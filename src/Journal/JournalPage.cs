using UnityEngine;

using UI;

using TMPro;

namespace Journal
{
	/// <summary>
	/// A single journal page. This script simply handles mounting a journal
	/// entry and displaying it.
	/// </summary>
	public class JournalPage : MonoBehaviour
	{
		[SerializeField]
		private UIShowable m_Showable;

		[SerializeField]
		private JournalText m_Text;
        
		[SerializeField]
		private JournalSketch m_Sketch;

		/// <summary>
		/// Whether this panel is fully visible. Used for animation checks.
		/// </summary>
		public bool IsFullyShown => m_Showable?.IsFullyShown ?? true;

		/// <summary>
		/// Whether this panel is fully hidden. Used for animation checks.
		/// </summary>
		public bool IsFullyHidden => m_Showable?.IsFullyHidden ?? true;

		/// <summary>
		/// Shows the given entry.
		/// </summary>
		/// <param name="entry">The entry to show.</param>
		/// <param name="immediate">Whether to show the entry immeidately.</param>
		public void Show(JournalEntry entry, int pageID, int numPages, bool immediate)
		{
			// Hiding immediately first restarts the show animation from hidden even if the page
			// was already visible.
			m_Showable?.Hide(true);
			m_Text?.ShowEntry(entry, pageID, numPages);
			m_Sketch?.ShowEntry(entry);
			m_Showable?.Show(immediate);
		}

		/// <summary>
		/// Hides the journal entry.
		/// </summary>
		/// <param name="immediate">Whether to hide the entry immediately.</param>
		public void Hide(bool immediate)
        {
			m_Showable?.Hide(immediate);
        }
    }
}
