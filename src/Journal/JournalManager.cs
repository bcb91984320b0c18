/*
 * A single manager asset, loaded lazily from Resources, holds the authored list of every journal
 * entry and the runtime JournalState. After the first scene loads the state is created. ResetState
 * swaps in a fresh empty state, so handlers added to the old state's Changed event stay attached
 * to that discarded object.
 */
using UnityEngine;

using System.Collections.Generic;
namespace Journal
{
    [CreateAssetMenu(fileName = "Journal Manager", menuName = "Journal/Journal Manager")]
    public class JournalManager : ScriptableObject
    {
        [SerializeField]
        private List<JournalEntry> m_Entries = new List<JournalEntry>();


        private static JournalManager ms_Instance;
        private const string PATH = "Journal Manager";
        private JournalState m_State = null;


        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void InitializeInputManager()
        {
            var instance = JournalManager.Instance;
            instance.Ref()?.Initialise();
        }

        public static JournalManager Instance
        {
            get
            {
                // Loads on first access; if the asset is missing, Instance returns null and the
                // load is tried again on the next access.
                if(ms_Instance == null)
                {
                    ms_Instance = Resources.Load<JournalManager>(PATH);
                }
                return ms_Instance;
            }
        }

        public IEnumerable<JournalEntry> All => m_Entries;

        public JournalState State => m_State;


        public void ResetState()
        {
            m_State = new JournalState();
        }

        private void Initialise()
        {
            ResetState();
        }
    }
}
