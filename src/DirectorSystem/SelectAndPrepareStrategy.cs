/*
 * Shows the strategy selection UI and waits until currentStrategy changes, either from the UI or
 * from typing a strategy number followed by a space. Stop, reached through that change, hides the
 * UI and picks a random table size within the strategy's limit. It then builds activeTable from a
 * table with that seat count, loads the strategy's techniques and starts its sequence. Start adds
 * the keyboard and var listeners, and Stop removes them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace DirectorSystem
{
    [CreateDirectionMenu("Strategies/Select And Prepare")]
    class SelectAndPrepareStrategy : Direction, IGameEventListener
    {
        [HideInInspector]
        [SerializeField] BoolVar showUI;

        [HideInInspector]
        [SerializeField] StrategyVar currentStrategy;
        [SerializeField] StrategyManager manager;

        [SerializeField] IntVar playerCount;
        [SerializeField] TableDataVar activeTable;
        [SerializeField] List<TableDataVar> potentialTables;
        /// <summary>
        /// Static, so every instance shares it; it is filled from potentialTables only while empty.
        /// </summary>
        static readonly List<TableDataVar> ms_shuffledPotentialTables = new List<TableDataVar>();

        float m_lastCharInputTime;
        /// <summary>
        /// Digits typed so far; for example, '1' then '2' within a second, followed by a space,
        /// selects strategy 12.
        /// </summary>
        string m_typedChars;
        const float TYPING_RESET_TIME = 1f;

        public override void Start()
        {
            // Set up steering input scheme
            m_typedChars = "";
            if (Keyboard.current != null)
            {
                Keyboard.current.onTextInput += OnTextInput;
            }

            currentStrategy.RegisterListener(this);
            manager.PopulateOptions();
            
            showUI.value = true;
        }

        void OnTextInput(char c)
        {
            if (c == ' ') {
                // TryParse fails on an empty or non-numeric buffer, and a null lookup changes
                // nothing; in every case the buffer is cleared.
                if (int.TryParse(m_typedChars.TrimEnd(), out int id)) {
                    Strategy strategy = manager[id];
                    if (strategy != null) {
                        currentStrategy.value = strategy;
                    }
                }
                m_typedChars = "";
            }
            else {
                float currentTime = Time.unscaledTime;
                float diff = currentTime - m_lastCharInputTime;
                // A gap longer than TYPING_RESET_TIME starts a new number instead of extending the
                // old one.
                m_typedChars = diff > TYPING_RESET_TIME ? c.ToString() : m_typedChars + c.ToString();
                m_lastCharInputTime = currentTime;
        	}
        }

        public override void Stop()
        {
            // Release steering input scheme
            if (Keyboard.current != null)
            {
                Keyboard.current.onTextInput -= OnTextInput;
            }

            currentStrategy.UnregisterListener(this);

            // Without a strategy, nothing is prepared; only the listeners are released before the
            // base stop.
            if (currentStrategy.value == null)
            {
                Debug.LogWarning($"SelectAndPrepareStrategy direction stopping with no currentStrategy to start.");
                base.Stop();
                return;
            }

            showUI.value = false;

            // Set table
            var tableSize = Random.Range(3, currentStrategy.value.maxTableSize + 1);

            if (ms_shuffledPotentialTables.Count == 0)
            {
                ms_shuffledPotentialTables.AddRange(potentialTables);
            }
            Util.FSShuffle(ms_shuffledPotentialTables);

            // The first shuffled table with exactly tableSize seats is used; if none matches,
            // activeTable and playerCount keep their old values.
            for (int i=0; i<ms_shuffledPotentialTables.Count; i++)
            {
                var table = ms_shuffledPotentialTables[i];
                if (table.value.seats.Length == tableSize)
                {
                    activeTable.value = new TableData(table.value.seats);
                    playerCount.value = activeTable.value.seats.Length;
                    break;
                }
            }
            
            currentStrategy.value.LoadTechniques();
            DirectorController.Instance.StartSequence(currentStrategy.value.sequence);
            base.Stop();
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            Stop();
        }
    }
}
