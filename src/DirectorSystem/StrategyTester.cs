namespace DirectorSystem
{
    using UnityEngine;

    [CreateDirectionMenu("Strategies/Tester")]
    class StrategyTester : Direction // needs to be a direction because it needs udpate command since sequences don't have update
    {
        [HideInInspector][SerializeField] private StrategyVar currentStrategy;

        public override void Start()
        {
            Stop();
        }

        /// <summary>
        /// Start only calls Stop, which loads the techniques and starts the strategy's sequence;
        /// currentStrategy must be set, because the second line reads it unguarded.
        /// </summary>
        public override void Stop()
        {
            currentStrategy.Ref()?.value.LoadTechniques();
            DirectorController.Instance.StartSequence(currentStrategy.value.sequence);
            base.Stop();
        }
    }
}
