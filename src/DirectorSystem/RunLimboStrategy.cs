/*
 * Picks a random unlocked limbo strategy and gives each of its techniques the entry's suspicion
 * settings. It then starts the strategy's sequence and stops; the settings are applied before the
 * sequence starts.
 */
using UnityEngine;

namespace DirectorSystem {

    [CreateDirectionMenu("Strategies/Run Limbo Strategy")]
    class RunLimboStrategy : Direction {
        [HideInInspector]
        [SerializeField] StrategyManager strategyManager;

        public override void Start() {
			var strategy = strategyManager.GetRandomUnlockedLimboStrategy();
            foreach (var techniqueEntry in strategy.techniqueEntries) {
                techniqueEntry.id.miniScene.value.GetComponent<Technique>().SetSuspicionSettings(techniqueEntry.suspicionSettings);
            }

			DirectorController.Instance.StartSequence(strategy.sequence);
			Stop();
        }
    }
}
