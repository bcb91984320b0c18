/*
 * Turns requests for a journal entry and page into page-turn animations using two stacked pages.
 * ShowEntry only records the request and raises a dirty flag. A coroutine started on enable polls
 * that flag each frame, plays a sound, and picks a first-show, forward or backward animation by
 * comparing the new page number with the last one played. After each animation the background page
 * holds the current content and the foreground page is hidden again.
 */
using System.Collections;

using UnityEngine;

using Fentafen.Audio;

namespace Journal
{
	/// <summary>
	/// Responsible for showing animations between pages.
	/// </summary>
	public class JournalPages : MonoBehaviour
	{
		[SerializeField]
		private JournalPage m_FgPage;

		[SerializeField]
		private JournalPage m_BgPage;

		[Header("Sound Effects")]
		[SerializeField]
		private SoundEffect m_PageChangeSfx;

		private JournalEntry m_Entry;
		private int m_PageID;
		private int m_NumPages;
		private bool m_IsDirty;

		private bool m_IsInitialised;

		#region Unity Methods
		protected void OnEnable()
		{
			// Cleared so the first request after each enable takes the first-show path instead of
			// comparing against the page from before the disable.
			m_IsInitialised = false;
			StartCoroutine(Animation_Coroutine());
		}

		protected void OnDisable()
        {
			// Resetting the request makes a repeat request for the previously shown page count as
			// a change after re-enabling.
			m_Entry = null;
			m_PageID = 0;
			m_NumPages = 0;
        }
        #endregion

        /// <summary>
        /// Change the entry that will be shown.
        /// </summary>
        /// <param name="entry">The given entry.</param>
        public void ShowEntry(JournalEntry entry, int pageID, int numPages)
		{
			// Requests identical to the current one are ignored, so repeated calls do not replay
			// the animation.
			if (m_Entry != entry || m_PageID != pageID || m_NumPages != numPages)
			{
				m_Entry = entry;
				m_PageID = pageID;
				m_NumPages = numPages;
				m_IsDirty = true;
			}
		}

		private IEnumerator Animation_Coroutine()
		{
			// These hold the page played before the current request; a backward turn redraws it on
			// the foreground so it can animate away.
			JournalEntry lastEntry = m_Entry;
			int lastPageID = m_PageID;

			while (true)
			{
				while (!m_IsDirty)
				{
					yield return null;
				}

				// Cleared before the fields are read, so a request arriving mid-animation sets the
				// flag again and is played on the next loop with the latest values.
				m_IsDirty = false;

				JournalEntry entry = m_Entry;
				int pageID = m_PageID;
				int numPages = m_NumPages;

				m_PageChangeSfx?.Play();

				// First ever performance.
				if (!m_IsInitialised)
				{
					Debug.Log($"[Journal] Performing first show: {entry.name}");
					m_IsInitialised = true;
					m_BgPage.Hide(true);
					m_FgPage.Show(entry, pageID, numPages, false);

					while (!m_FgPage.IsFullyShown)
					{
						yield return null;
					}

					m_BgPage.Show(entry, pageID, numPages, true);
					m_FgPage.Hide(true);
				}

				// Moving forward.
				else if (pageID >= lastPageID)
				{
					Debug.Log($"[Journal] Performing forward turn: {entry.name}");
					m_FgPage.Show(entry, pageID, numPages, false);

					while (!m_FgPage.IsFullyShown)
					{
						yield return null;
					}

					m_BgPage.Show(entry, pageID, numPages, true);
					m_FgPage.Hide(true);
				}

				// Moving backward.
				else
				{
					Debug.Log($"[Journal] Performing backward turn: {entry.name}");
					// For example, going from page 3 to page 2, the background shows page 2 at
					// once, the foreground shows page 3 at once, and hiding the foreground reveals
					// page 2.
					m_BgPage.Show(entry, pageID, numPages, true);
					m_FgPage.Show(lastEntry, lastPageID, numPages, true);
					m_FgPage.Hide(false);

					while (!m_FgPage.IsFullyHidden)
					{
						yield return null;
					}

					m_FgPage.Hide(true);
				}

				lastEntry = entry;
				lastPageID = pageID;

				yield return null;
			}
		}
	}
}
