/*
 * Loaded from Resources as "Strategy Manager", this asset tracks which strategies are unlocked in
 * a bool array that lines up by position with the strategies array. It fills the selection option
 * variables from a shuffled pool and chooses limbo strategies whose techniques are all covered by
 * unlocked strategies. A non-silent unlock only sets unlockedStrategy; when that variable raises
 * its event, OnEventRaised marks the strategy's position unlocked and fires StrategyUnlocked.
 * StrategyUnlockCelebration subscribes to that event.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

[CreateAssetMenu(fileName = "Strategy Manager", menuName = "Strategy Manager", order = 0)]
public class StrategyManager : ScriptableObject, IGameEventListener
{
    [InspectorButton(nameof(PopulateOptions), typeof(StrategyManager))]
    [SerializeField]
    private Strategy[] strategies;

    /// <summary>
    /// Lines up by position with strategies; TotalFreeplayableUnlocked indexes both arrays with the
    /// same i, so they need to be the same length.
    /// </summary>
    [SerializeField]
    private bool[] unlockStates;

    [SerializeField]
    private StrategyVar unlockedStrategy;

    [SerializeField]
    private StrategyVar currentStrategy;


    [SerializeField]
    private StrategyVar[] strategySelectionOptions;

    private static StrategyManager ms_Instance;

    private const string PATH = "Strategy Manager";

    /// <summary>
    /// Strategies not yet handed out. The pool persists between PopulateOptions calls, so
    /// successive fills draw without repeats until it runs out and is refilled.
    /// </summary>
    public List<Strategy> m_StrategyOptionPool = new List<Strategy>();

    [Space]
    [SerializeField]
    private LimboStrategy[] limboStrategies;

    [SerializeField]
    private LimboStrategy limboFallbackStrategy;

    protected void OnEnable()
    {
        this.unlockedStrategy.RegisterListener(this);
    }

    protected void OnDisable()
    {
        this.unlockedStrategy.UnregisterListener(this, true);
    }

    /// <summary>
    /// Resets Everything to default
    /// </summary>
    public void Reset()
    {
        for (int i = 0; i < this.unlockStates.Length; i++)
        {
            this.unlockStates[i] = false;
        }

        this.m_StrategyOptionPool.Clear();
    }

    public static StrategyManager Instance
    {
        get
        {
            // Unity's object truth test treats a destroyed asset as missing, so the asset is
            // loaded again in that case.
            if (!ms_Instance)
            {
                ms_Instance = Resources.Load<StrategyManager>(PATH);
            }

            return ms_Instance;
        }
    }

    /// <summary>
    /// Looks up by id, not by array position. For example, with ids 7 and 3 in that order, this[3]
    /// returns the second element; an id with no match returns null.
    /// </summary>
    public Strategy this[int index]
    {
        get
        {
            foreach (var strategy in this.strategies)
            {
                if (strategy != null && strategy.id == index)
                {
                    return strategy;
                }
            }

            return null;
        }
    }

    public IEnumerable<Strategy> AllStrategies => this.strategies;

    public int TotalUnlocked
    {
        get
        {
            int unlocked = 0;
            foreach (var state in this.unlockStates)
            {
                if (state)
                {
                    unlocked++;
                }
            }

            return unlocked;
        }
    }

    public int TotalFreeplayableUnlocked
    {
        get
        {
            int unlocked = 0;
            for (int i = 0; i < this.strategies.Length; i++)
            {
                Strategy strategy = this.strategies[i];

                if (!strategy.disableInFreeplay && this.unlockStates[i])
                {
                    unlocked++;
                }
            }

            return unlocked;
        }
    }

    /// <summary>
    /// Counts every entry, including those disabled in freeplay, and is used as the denominator on
    /// the unlock celebration.
    /// </summary>
    public int TotalStrategiesDisplayNumber => this.strategies.Length;

    public IEnumerable<Strategy> OptionPool => this.m_StrategyOptionPool;

    /// <summary>
    /// Each id goes through the indexer, so an id with no match adds null to the pool.
    /// </summary>
    public void SetOptionPoolIDs(IEnumerable<int> strategyIDs)
    {
        this.m_StrategyOptionPool.Clear();

        if (strategyIDs != null)
        {
            foreach (int strategyID in strategyIDs)
            {
                this.m_StrategyOptionPool.Add(this[strategyID]);
            }
        }
    }

    public void ChosenStrategyOption(StrategyVar strategy)
    {
        this.currentStrategy.value = strategy;
    }

    /// <summary>
    /// Slots at or past the number of freeplay-unlocked strategies are cleared. When the pool is
    /// empty, it is refilled, and the strategies already placed in earlier slots during this pass
    /// are removed. For example, with 3 slots and unlocked A and B: slot 0 refills the pool with
    /// {A,B}, shuffles it and takes one; slot 1 takes the other; slot 2 is cleared.
    /// </summary>
    public void PopulateOptions()
    {
        for (int i = 0; i < this.strategySelectionOptions.Length; i++)
        {
            if (i >= this.TotalFreeplayableUnlocked)
            {
                this.strategySelectionOptions[i].value = null;
                continue;
            }

            if (this.m_StrategyOptionPool.Count == 0)
            {

                foreach (var strategy in this.strategies)
                {
                    if (!strategy.disableInFreeplay && this.IsUnlocked(strategy))
                    {
                        this.m_StrategyOptionPool.Add(strategy);
                    }
                }

                // Slots before i were filled during this pass, so removing their strategies keeps
                // a refill from repeating one of them.
                for (int j = 0; j < i; j++)
                {
                    this.m_StrategyOptionPool.Remove(this.strategySelectionOptions[j].value);
                }

                Util.FSShuffle(this.m_StrategyOptionPool);
            }

            this.strategySelectionOptions[i].value = this.m_StrategyOptionPool[0];
            this.m_StrategyOptionPool.RemoveAt(0);
        }
    }

    public bool IsUnlocked(int strategyIndex)
    {
        Strategy strategy = this[strategyIndex];
        return this.IsUnlocked(strategy);
    }

    /// <summary>
    /// Matches by reference position; ElementAtOrDefault makes a position past the end of
    /// unlockStates read as false.
    /// </summary>
    public bool IsUnlocked(Strategy strategy)
    {
        if (strategy != null)
        {
            for (int i = 0; i < this.strategies.Length; i++)
            {
                if (this.strategies.ElementAtOrDefault(i) == strategy)
                {
                    return this.unlockStates.ElementAtOrDefault(i);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// The parameter is an id passed to the indexer. A silent unlock sets the flag directly and
    /// raises nothing. Otherwise, only a strategy that is still locked is assigned to
    /// unlockedStrategy, and its flag is set later in OnEventRaised. An id with no match gives
    /// index -1, so the array access throws.
    /// </summary>
    public void Unlock(int strategyIndex, bool silent = false)
    {
        Strategy strategy = this[strategyIndex];
        
        if (silent)
        {
            this.unlockStates[this.IndexOfStrategy(this[strategyIndex])] = true;
        }
        else
        {
            if (this.unlockStates[this.IndexOfStrategy(strategy)] == false)
            {
                this.unlockedStrategy.value = strategy;
            }
        }
    }

    public void Lock(int strategyID)
    {
        this.unlockStates[this.IndexOfStrategy(this[strategyID])] = false;
    }

    /// <summary>
    /// Unlocking from here takes the non-silent path, so it goes through unlockedStrategy; locking
    /// is immediate.
    /// </summary>
    public void ToggleLockedState(int strategyID)
    {
        if (this.IsUnlocked(this[strategyID]))
        {
            this.Lock(strategyID);
        }
        else
        {
            this.Unlock(strategyID);
        }
    }

    public LimboStrategy GetRandomUnlockedLimboStrategy()
    {
        // Falls back to limboFallbackStrategy when no limbo strategy is playable; otherwise the
        // index comes from Util.RandInt with bounds 0 and the count.
        List<LimboStrategy> unlockedLimboStrategies = this.GetPlayableLimboStrategies();

        if (unlockedLimboStrategies.Count == 0)
        {
            return this.limboFallbackStrategy;
        }

        var index = Util.RandInt(0, unlockedLimboStrategies.Count);

        return unlockedLimboStrategies[index];
    }

    /// <summary>
    /// A limbo strategy counts as playable when each of its technique ids appears in some unlocked
    /// strategy's entries. For example, a limbo strategy needing techniques X and Y fails if only X
    /// is found, while one with no entries always passes.
    /// </summary>
    private List<LimboStrategy> GetPlayableLimboStrategies()
    {
        bool IsTechniquePlayable(TechniqueId techniqueId)
        {
            foreach (var strategy in this.strategies)
            {
                if (!this.IsUnlocked(strategy)) continue;

                foreach (var techniqueEntry in strategy.techniqueEntries)
                {
                    if (techniqueEntry.id == techniqueId)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        bool IsLimboStrategyPlayable(LimboStrategy strategy)
        {
            foreach (var techniqueEntry in strategy.techniqueEntries)
            {
                if (!IsTechniquePlayable(techniqueEntry.id))
                {
                    return false;
                }
            }

            return true;
        }

        var unlockedLimboStrategies = new List<LimboStrategy>();
        for (int i = 0; i < this.limboStrategies.Length; i++)
        {
            if (IsLimboStrategyPlayable(this.limboStrategies[i]))
            {
                unlockedLimboStrategies.Add(this.limboStrategies[i]);
            }
        }

        return unlockedLimboStrategies;
    }

    public void PrintAvailableLimboStrategies()
    {
        var limboStrategies = this.GetPlayableLimboStrategies()
                                    .Select(limboStrategy => limboStrategy.name);
        Debug.Log("Playable Limbo Strategies Are: " + string.Join(", ", limboStrategies));
    }

    public void OnEventRaised(GameEvent raisedEvent)
    {
        // A null value is ignored. Otherwise the flag is set before the event is fired, so
        // handlers already see the raised TotalUnlocked.
        if (this.unlockedStrategy.value != null)
        {
            this.unlockStates[this.IndexOfStrategy(this.unlockedStrategy.value)] = true;
            this.StrategyUnlocked?.Invoke(this.unlockedStrategy.value);
        }
    }

    /// <summary>
    /// Static wrappers that take the manager as a parameter, registered under the names given in
    /// the attributes.
    /// </summary>
    [ExposedFunction("Strategy/Unlocked Strategy Count")]
    private static int UnlockedStrategyCount(StrategyManager strategyManager)
    {
        return strategyManager.TotalUnlocked;
    }

    [ExposedFunction("Strategy/Is Strategy Unlocked")]
    private static bool IsStrategyUnlocked(StrategyManager strategyManager, Strategy strategy)
    {
        return strategyManager.IsUnlocked(strategy);
    }

    /// <summary>
    /// Compares by reference and returns -1 when the strategy is not in the array.
    /// </summary>
    private int IndexOfStrategy(Strategy strategy)
    {
        for (int i = 0; i < this.strategies.Length; i++)
        {
            if (this.strategies.ElementAtOrDefault(i) == strategy)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Starts with an empty handler, so the event has an invocation list even when nothing has
    /// subscribed.
    /// </summary>
    public event Action<Strategy> StrategyUnlocked = (a) => { };
}
