/*
 * A journal list panel that clones template objects into one button per unlocked entry, with a
 * quarter heading wherever the quarter changes. Selection flows both ways: SetSelectedIndex pushes
 * an index into the toggle group, and toggles picked there are turned back into an index and
 * announced through SelectedIndexChanged. The scroll view follows the selected button, jumping at
 * once when the dialog gains focus and tweening on later picks. Showing and hiding the dialog play
 * their sound effects.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using DG.Tweening;

using Fentafen.Audio;

using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Journal
{
    public class JournalSummary : MonoBehaviour
    {
        [Header("Components")]
            [SerializeField]
            private UIDialog m_Dialog = null;

            [SerializeField]
            private ScrollRect m_ScrollView = null;

            [SerializeField]
            private UIToggleGroup m_ToggleGroup = null;

            [SerializeField]
            private JournalQuarterTitle m_QuarterTitleTemplate = null;

            [SerializeField]
            private JournalEntryButton m_EntryButtonTemplate = null;

        [Header("Sound Effects")]
            [SerializeField]
            private SoundEffect m_ShowSfx = null;

            [SerializeField]
            private SoundEffect m_HideSfx = null;


        /// <summary>
        /// Holds the infos from SetEntries; SyncItems builds one button per info in the same order,
        /// so an index into m_Buttons is also an index here.
        /// </summary>
        private readonly List<JournalState.JournalInfo> m_JournalInfos = new List<JournalState.JournalInfo>();

        private readonly List<JournalQuarterTitle> m_Titles = new List<JournalQuarterTitle>();
        private readonly List<JournalEntryButton> m_Buttons = new List<JournalEntryButton>();

        /// <summary>
        /// -1 means nothing selected; SelectedInfo then yields null through ElementAtOrDefault.
        /// </summary>
        private int m_SelectedIndex = -1;

        /// <summary>
        /// The running scroll coroutine, kept so a newer scroll request can stop it first.
        /// </summary>
        private Coroutine m_ScrollCoroutine;


        protected void Awake()
        {
            if(m_Dialog != null)
            {
                m_Dialog.IsShownChanged += Dialog_ShownChanged;
                m_Dialog.IsFocusedChanged += Dialog_FocusChanged;
            }
        }

        protected void Start()
        {
            if(m_ToggleGroup != null)
            {
                m_ToggleGroup.ValueChanged += ToggleGroup_ValueChanged;
            }
        }


        public int SelectedIndex => m_SelectedIndex;

        public JournalState.JournalInfo SelectedInfo => m_JournalInfos.ElementAtOrDefault(m_SelectedIndex);

        public JournalEntry SelectedEntry => SelectedInfo?.Entry;

        /// <summary>
        /// Raised by the toggle group handler with the index of the picked button.
        /// </summary>
        public event System.Action<int> SelectedIndexChanged = (a) => { };


        public void SetEntries(IEnumerable<JournalState.JournalInfo> infos)
        {
            m_JournalInfos.Clear();
            // Items are rebuilt from scratch while m_SelectedIndex is left as is, so it now points
            // into the new list.
            m_JournalInfos.AddRange(infos);

            SyncItems();
        }

        public void SetSelectedIndex(int selected)
        {
            // Not range-checked; an out-of-range index selects no entry, SyncSelection finds no
            // button, and the toggle group is left unchanged.
            m_SelectedIndex = selected;

            SyncSelection();
        }


        private void ScrollToFocus(bool immediately)
        {
            // Stops an earlier scroll coroutine so only the latest selection is followed.
            if(m_ScrollCoroutine != null)
            {
                StopCoroutine(m_ScrollCoroutine);
            }

            var entry = SelectedEntry;
            var button = m_Buttons.FirstOrDefault(b => b.Entry == entry);
            var buttonRT = button.Ref()?.GetRT();

            if(buttonRT != null)
            {
                // Coroutines cannot start on an inactive object, so an inactive panel falls back
                // to an immediate scroll.
                if(immediately || !gameObject.activeInHierarchy)
                {
                    m_ScrollView.Ref()?.ScrollToCentre(buttonRT);
                }
                else
                {
                    m_ScrollCoroutine = StartCoroutine(EnsureVisibility_Coroutine(buttonRT));
                }
            }
            
        }

        private IEnumerator EnsureVisibility_Coroutine(RectTransform buttonRT)
        {
            // If the scroll view is disabled, waits one frame at a time until it is active, then
            // jumps without animation; otherwise it tweens the vertical position over half a
            // second.
            if(!m_ScrollView.isActiveAndEnabled)
            {
                while (!m_ScrollView.isActiveAndEnabled)
                {
                    yield return null;
                }

                m_ScrollView.ScrollToCentre(buttonRT);
            }
            else
            {
                var targetPosition = m_ScrollView.GetScrollPositionToCentre(buttonRT);

                m_ScrollView.DOVerticalNormalizedPos(targetPosition.y, 0.5f);
            }
        }

        private void SyncItems()
        {
            DestroyItems();

            // A heading is made only where the quarter differs from the previous info's, e.g.
            // quarters 0, 0, 1 give heading 0, two buttons, heading 1, one button.
            var prevQuarter = -1;

            foreach(var info in m_JournalInfos)
            {
                var entry = info.Entry;

                if(info.Quarter != prevQuarter)
                {
                    prevQuarter = info.Quarter;

                    CreateQuarterTitle(prevQuarter);
                }

                CreateEntryButton(entry);
            }
        }

        private void SyncSelection()
        {
            var entry = SelectedEntry;
            var button = m_Buttons.FirstOrDefault(b => b.Entry == entry);

            if(button != null)
            {
                m_ToggleGroup.Ref()?.SetValue(button.Toggleable);
            }
        }

        private void CreateQuarterTitle(int quarterID)
        {
            // Clones sit under the template's parent; Instantiate copies the template's active
            // state, so each clone is activated explicitly.
            var newTitle = GameObject.Instantiate(m_QuarterTitleTemplate, m_QuarterTitleTemplate.transform.parent);

            newTitle.name = $"Quarter: {quarterID}";

            newTitle.SetQuarter(quarterID);

            newTitle.gameObject.SetActive(true);

            m_Titles.Add(newTitle);
        }

        private void CreateEntryButton(JournalEntry entry)
        {
            var newButton = GameObject.Instantiate(m_EntryButtonTemplate, m_EntryButtonTemplate.transform.parent);

            newButton.name = $"Entry: {entry.name}";

            newButton.SetEntry(entry);

            newButton.gameObject.SetActive(true);

            m_Buttons.Add(newButton);
        }

        private void DestroyItems()
        {
            foreach(var title in m_Titles)
            {
                // Destroy takes effect at the end of the frame, so old items briefly share the
                // hierarchy with the new ones made right after.
                GameObject.Destroy(title.gameObject);
            }

            foreach(var button in m_Buttons)
            {
                GameObject.Destroy(button.gameObject);
            }

            m_Titles.Clear();
            m_Buttons.Clear();
        }

        private void Dialog_ShownChanged(UIBasePanel dialog, bool isShown)
        {
            if(isShown)
            {
                m_ShowSfx.Ref()?.Play();
            }
            else
            {
                m_HideSfx.Ref()?.Play();
            }
        }

        private void Dialog_FocusChanged(UIBasePanel dialog, bool isFocused)
        {
            if(isFocused)
            {
                var entry = SelectedEntry;
                // Falls back to the first button when no selected entry has one, so focus lands on
                // some item whenever the list isn't empty.
                var button = m_Buttons.FirstOrDefault(b => b.Entry == entry) ?? m_Buttons.FirstOrDefault();

                if(button != null)
                {
                    SelectionHelper.SetSelected(button.gameObject, false);
                }

                // Focus scrolls at once instead of animating.
                ScrollToFocus(true);
            }
        }

        private void ToggleGroup_ValueChanged(UIToggleGroup toggleGroup, UIToggleable toggleable)
        {
            if(toggleable != null)
            {
                var button = toggleable.GetComponent<JournalEntryButton>();

                // A toggle without a JournalEntryButton, or one not built here, gives -1 and
                // leaves the selection unchanged, though scrolling still follows the current
                // selection.
                var index = m_Buttons.IndexOf(button);
                if(index >= 0)
                {
                    m_SelectedIndex = index;
                    SelectedIndexChanged(m_SelectedIndex);
                }

                ScrollToFocus(false);
            }
        }
    }
}
