/*
 * The runtime record of unlocked journal entries, kept in unlock order, each tagged with the
 * quarter reached at that moment and a new flag. Unlock raises the quarter to the highest location
 * Section seen, appends an entry only once, and fires Changed. SetCurrent tracks the entry being
 * viewed and clears its new flag, while the lookups search the unlocked list by index, entry or
 * location.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Journal
{
    public class JournalState
    {
        /// <summary>
        /// Starts with an empty handler so Changed() can be invoked without a null check.
        /// </summary>
        public event System.Action Changed = () => { };


        [System.Serializable]
        public class JournalInfo
        {
            internal JournalInfo(int quarter, JournalEntry entry, bool isNew = true)
            {
                Quarter = quarter;
                Entry = entry;
                IsNew = isNew;
            }

            /// <summary>
            /// The journal quarter at the moment of unlocking; it is not recomputed if the quarter
            /// later rises.
            /// </summary>
            public int Quarter { get; }
            public JournalEntry Entry { get; }
            public bool IsNew { get; set; }
        }

        private readonly List<JournalInfo> m_Unlocked = new List<JournalInfo>();

        /// <summary>
        /// Only grows: Unlock takes the max with each location's Section, e.g. sections 2 then 1
        /// leave it at 2.
        /// </summary>
        private int m_Quarter = 0;
        private JournalInfo m_Current = null;

        public int Quarter => m_Quarter;

        public int NumUnlocked => m_Unlocked.Count;

        public IEnumerable<JournalEntry> UnlockedEntries => m_Unlocked.Select(i => i.Entry);

        public IEnumerable<JournalInfo> UnlockedInfos => m_Unlocked;

        public JournalInfo Current => m_Current;

        public bool AreAllEntriesUnread
        {
            get
            {
                // An empty journal reports false, rather than the true that All returns for no
                // items.
                if(m_Unlocked.Any())
                {
                    return m_Unlocked.All(i => i.IsNew);
                }

                return false;
            }
        }

        public JournalEntry GetEntry(int index) => m_Unlocked.ElementAtOrDefault(index)?.Entry;

        public JournalInfo GetInfo(int index) => m_Unlocked.ElementAtOrDefault(index);

        public JournalInfo GetInfo(JournalEntry entry) => m_Unlocked.FirstOrDefault(info => info.Entry == entry);

        public bool IsUnlocked(JournalEntry entry) => m_Unlocked.Any(info => info.Entry == entry);

        public JournalInfo GetFirstNewInfoByLocation(MapLocation location) => m_Unlocked.FirstOrDefault(info => info.IsNew && info.Entry.Location == location);

        /// <summary>
        /// Unlike the method above, read state is ignored and the most recent unlock at the
        /// location wins.
        /// </summary>
        public JournalInfo GetLastInfoByLocation(MapLocation location) => m_Unlocked.LastOrDefault(info => info.Entry.Location == location);


        public void UnlockByVisit(MapLocation location, int visitID)
        {
            foreach(var entry in JournalManager.Instance.All)
            {
                if(entry != null)
                {
                    if(entry.Location == location && entry.Visit == visitID)
                    {
                        Unlock(entry);
                    }
                }
            }
        }

        public void Unlock(JournalEntry entry, bool isNew = true)
        {
            if(entry.Location != null)
            {
                // The quarter advances even when the entry turns out to be unlocked already.
                m_Quarter = Mathf.Max(m_Quarter, entry.Location.Section);
            }

            // A repeat unlock keeps the original info, so its quarter and new flag stay as they
            // were, yet Changed still fires.
            if(!IsUnlocked(entry))
            {
                var info = new JournalInfo(m_Quarter, entry, isNew);
                m_Unlocked.Add(info);
            }

            Changed();
        }

        public void SetCurrent(JournalInfo info)
        {
            m_Current = info;

            if(m_Current != null)
            {
                m_Current.IsNew = false;
            }
        }
    }
}
