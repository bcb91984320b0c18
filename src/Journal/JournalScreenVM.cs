/*
 * Runs the journal screen. When the screen is shown, it copies the unlocked journal infos into a
 * list, starts at the index of the current info and passes the list to the summary. Prev and next
 * buttons, left and right navigation and summary selection all go through ShowPage, which clamps
 * the index and sets a dirty flag. Update then calls Sync at most once per frame to pass the entry
 * to the page animator and set which navigation buttons can be pressed.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UI;
using Fentafen.Audio;
using UnityEngine.InputSystem;

namespace Journal
{
	/// <summary>
	/// Synchronises the journals and the switching between pages.
	/// </summary>
    public class JournalScreenVM : MonoBehaviour
    {
		[SerializeField]
		private UIScreen m_Screen;

		[SerializeField]
		private JournalSummary m_Summary;

		[SerializeField]
		private JournalPages m_Pages;

		[SerializeField]
		private UIComponent m_Selectable;

		[SerializeField]
		private UIButton m_PrevButton;

		[SerializeField]
		private UIButton m_NextButton;

		[SerializeField]
		private UIButton m_SummaryButton;

        [Header("Sound Effects")]
		[SerializeField]
		private SoundEffect m_StartSfx;

		[SerializeField]
		private SoundEffect m_LeaveSfx;

		[Header("Debug")]
		[SerializeField]
		private bool m_ShowAll;

		[SerializeField]
		private string m_SummaryID = "summary";

        /// <summary>
        /// Rebuilt each time the screen is shown; an info's position in this list is its page ID.
        /// </summary>
        private readonly List<JournalState.JournalInfo> m_Infos = new List<JournalState.JournalInfo>();
		private int m_PageID;
		private bool m_IsDirty;

		public int NumPages => m_Infos.Count;
		public JournalEntry SelectedEntry => SelectedInfo.Entry;
		/// <summary>
		/// ElementAtOrDefault returns the default value instead of throwing when m_PageID is
		/// outside the list.
		/// </summary>
		public JournalState.JournalInfo SelectedInfo => m_Infos.ElementAtOrDefault(m_PageID);

		#region Unity Methods
		protected void Awake()
		{
			if (m_Screen != null)
			{
				m_Screen.IsShownChanged += Screen_ShownChanged;
				m_Screen.IsFocusedChanged += Screen_FocusChanged;
			}
		}

		protected void Start()
		{
			// Left and right handlers are attached only when the navigable is a UINavigable.
			if (m_Selectable?.Navigable is UINavigable navigable)
			{
				navigable.LeftNavigated += Selectable_LeftNavigated;
				navigable.RightNavigated += Selectable_RightNavigated;
			}

			m_PrevButton?.Clicked.AddListener(PrevButton_Clicked);
			m_NextButton?.Clicked.AddListener(NextButton_Clicked);
			m_SummaryButton?.Clicked.AddListener(SummaryButton_Clicked);

			if (m_Summary != null)
			{
				m_Summary.SelectedIndexChanged += Summary_SelectedIndexChanged;
			}
		}

		protected void Update()
		{
			// Several ShowPage calls in one frame produce a single Sync.
			if (m_IsDirty)
			{
				m_IsDirty = false;
				Sync();
			}
		}
        #endregion

        #region Interface
        /// <summary>
        /// Activates the index screen showing the available entries.
        /// </summary>
        public void ShowSummary()
		{
			UIScreenManager.Instance.ShowDialog(m_SummaryID);
		}

		/// <summary>
		/// Flips to the previous page.
		/// </summary>
		public void PrevPage()
		{
			ShowPage(m_PageID - 1);
		}

		/// <summary>
		/// Flips to the next page.
		/// </summary>
		public void NextPage()
		{
			ShowPage(m_PageID + 1);
		}

		/// <summary>
		/// Flips to a specific page.
		/// </summary>
		public void ShowPage(int pageID)
		{
			// With 5 pages, NextPage on page 4 asks for 5, which clamps back to 4, so nothing
			// changes.
			pageID = Mathf.Clamp(pageID, 0, NumPages - 1);

			if (pageID != m_PageID)
			{
				m_PageID = pageID;
				m_IsDirty = true;
				// If this raises SelectedIndexChanged, the handler's ShowPage sees an unchanged
				// page and returns without looping.
				m_Summary?.SetSelectedIndex(m_PageID);
			}
		}
		#endregion

		#region Event Handlers
		private void Screen_ShownChanged(UIBasePanel dialog, bool isShown)
        {
			if (isShown)
            {
				m_Infos.Clear();
				m_Infos.AddRange(GetEntries());

				JournalState.JournalInfo current = JournalManager.Instance.State.Current;
				// IndexOf gives -1 when the current info is not among the unlocked ones, so Max
				// falls back to the first page.
				m_PageID = Mathf.Max(0, m_Infos.IndexOf(current));

				if (m_Summary != null)
				{
					m_Summary.SetEntries(m_Infos);
					m_Summary.SetSelectedIndex(m_PageID);
				}

				m_StartSfx?.Play();
				m_IsDirty = true;
            }

			else
            {
				m_LeaveSfx?.Play();
            }
        }

		private void Screen_FocusChanged(UIBasePanel dialog, bool isFocused)
		{
			if (isFocused)
			{
				SelectionHelper.SetSelected(m_Selectable?.gameObject, false);
				// The West action is handled only while this screen has focus; losing focus
				// removes the handler.
				InputManager.Instance.MiscInputActions.UI.West.performed += Input_WestPerformed;
			}

			else
			{
				InputManager.Instance.MiscInputActions.UI.West.performed -= Input_WestPerformed;
			}
		}

		private void Input_WestPerformed(InputAction.CallbackContext context)
		{
			if (m_Screen.IsFocused)
			{
				ShowSummary();
			}
		}

		private void Selectable_LeftNavigated(UINavigable.NavigationResult obj)
		{
			if (m_Screen.IsFocused)
			{
				PrevPage();
			}
		}

		private void Selectable_RightNavigated(UINavigable.NavigationResult obj)
		{
			if (m_Screen.IsFocused)
			{
				NextPage();
			}
		}

		private void PrevButton_Clicked()
		{
			PrevPage();
		}

		private void NextButton_Clicked()
		{
			NextPage();
		}

		private void SummaryButton_Clicked()
		{
			ShowSummary();
		}

		private void Summary_SelectedIndexChanged(int index)
		{
			ShowPage(index);
		}
        #endregion

        private void Sync()
		{
			if (SelectedInfo != null)
			{
				// Pages are numbered from one, so index 0 of 3 is shown as page 1 of 3.
				m_Pages.ShowEntry(SelectedEntry, m_PageID + 1, NumPages);
			}

			m_PrevButton?.SetInteractable(m_PageID > 0);
			// With 3 pages, index 2 disables the next button and index 0 disables the previous
			// one.
			m_NextButton?.SetInteractable(m_PageID < NumPages - 1);
		}

		/// <summary>
		/// Unlocked infos are taken as indices 0 to NumUnlocked minus one. The sequence is lazy and
		/// is read in full by AddRange.
		/// </summary>
		private IEnumerable<JournalState.JournalInfo> GetEntries()
		{
			JournalManager journal = JournalManager.Instance;
			int numEntries = journal.State.NumUnlocked;

			for (int index = 0; index < numEntries; index++)
			{
				JournalState.JournalInfo info = journal.State.GetInfo(index);
				yield return info;
			}
		}
	}
}
