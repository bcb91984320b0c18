/*
 * Unlocks once every strategy in a configured list is unlocked. It listens to the strategy
 * manager's StrategyUnlocked event. On each unlock it rechecks the whole list through IsUnlocked,
 * so the order in which strategies unlock does not matter.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Achievements
{
    // ##################################################
    // ##################################################
    /// <summary>
    /// Achievement when the player unlocks a strategy.
    /// </summary>
    [CreateAssetMenu(fileName = "Strategy Achievement", menuName = "Achievements/Strategy Achievement")]
    public class StrategyAchievement : Achievement
    {
        /// --------------------------------------------------
        /// <summary>
        /// List of strategies that must be unlocked to trigger the achievement.
        /// </summary>
        [Tooltip("List of strategies that must be unlocked to trigger the achievement.")]
        [Header("Settings")]
        [SerializeField] private List<Strategy> m_Strategies = default;


        // ##################################################
        // ##################################################
        public override void OnActivated()
        {
            base.OnActivated();

            var strategyManager = StrategyManager.Instance;
            if (strategyManager != null)
            {
                // Subscribed only when the strategy manager exists at activation time.
                strategyManager.StrategyUnlocked += StrategyManager_StrategyUnlocked;
            }
        }

        public override void OnDeactivated()
        {
            base.OnDeactivated();

            var strategyManager = StrategyManager.Instance;
            if (strategyManager != null)
            {
                strategyManager.StrategyUnlocked -= StrategyManager_StrategyUnlocked;
            }
        }


        // ##################################################
        // ##################################################
        private void StrategyManager_StrategyUnlocked(Strategy strategy)
        {
            var strategyManager = StrategyManager.Instance;
            // The whole list is checked rather than just the strategy passed in. With an empty
            // list, the first unlock of any strategy triggers the achievement.
            if (strategyManager != null
                && m_Strategies.All(s => strategyManager.IsUnlocked(s)))
            {
                RaiseTriggered();
            }
        }
    }
}
