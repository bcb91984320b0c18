/*
 * Draws a debug panel for a strategy manager. It has buttons to rebuild options and print limbo
 * strategies, bulk unlock and lock buttons, and one row per strategy that shows its lock state and
 * toggles it. A view flag switches the list between every strategy and only those not disabled in
 * freeplay, and the bulk actions and the rows all read that same filtered list. With no manager
 * assigned, only an error label is drawn.
 */
using System.Collections.Generic;
using System.Linq;
using UI;
using UnityEngine;

namespace DebugGUI
{
    public class StrategyMonitor : BaseMonitor
    {
        #region Editor

        [SerializeField]
        private StrategyManager m_StrategyManager = null;

        #endregion

        #region State

        /// <summary>
        /// Starts false, so the panel first lists only strategies not disabled in freeplay.
        /// </summary>
        private bool m_ShowAll = false;

        #endregion

        #region BaseMonitor

        public override string Title => "Strategies";

        public override bool IsExclusive => true;

        public override void Draw(DebugGUI.States guiState)
        {
            TitleRow(Title);

            if (m_StrategyManager != null)
            {
                BeginRow();
                if (Button("Re-populate Strategy Options"))
                {
                    m_StrategyManager.PopulateOptions();
                }
                if (Button("Print Available Limbo Strategies"))
                {
                    m_StrategyManager.PrintAvailableLimboStrategies();
                }
                EndRow();

                BeginRow();
                // The label names the view that a click switches to, not the one now shown.
                if (Button(m_ShowAll ? "Show Freeplay" : "Show All"))
                {
                    m_ShowAll = !m_ShowAll;
                }
                if (Button("Unlock All"))
                {
                    // Acts only on the strategies in the current view, so in the freeplay view the
                    // strategies disabled in freeplay keep their state.
                    foreach (var strategy in VisibleStrategies)
                    {
                        if (strategy != null)
                        {
                            // Passes silent: true so a debug unlock sets the flag with no celebration.
                            m_StrategyManager.Unlock(strategy.id, silent: true);
                        }
                    }
                }
                if (Button("Lock All"))
                {
                    foreach (var strategy in VisibleStrategies)
                    {
                        if (strategy != null)
                        {
                            m_StrategyManager.Lock(strategy.id);
                        }
                    }
                }
                EndRow();

                foreach (var strategy in VisibleStrategies)
                {
                    if (strategy != null)
                    {
                        bool isUnlocked = m_StrategyManager.IsUnlocked(strategy);
                        // Green with a Lock button means the strategy is unlocked; red with an
                        // Unlock button means it is locked.
                        if (ButtonRow(strategy.name, isUnlocked ? "Lock" : "Unlock", isUnlocked ? Color.green : Color.red))
                        {
                            m_StrategyManager.ToggleLockedState(strategy.id);
                        }
                    }
                }
            }
            else
            {
                LabelRow(Error("No Strategy Manager"));
            }
        }

        #endregion

        /// <summary>
        /// Null entries pass the freeplay filter and stay in the list, so every caller skips nulls
        /// itself.
        /// </summary>
        private IEnumerable<Strategy> VisibleStrategies => m_ShowAll ? m_StrategyManager.AllStrategies : m_StrategyManager.AllStrategies.Where(s => s == null || !s.disableInFreeplay);
    }
}
