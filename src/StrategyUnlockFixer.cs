/*
 * On start, reconciles each strategy's lock state with the saved map progress. For every location
 * and every visit index below its visit count, the strategies that visit grants are unlocked if
 * the visit has any recorded outcome. Otherwise they are locked, unless the visit is marked as a
 * replay or is the current visit. Unlocking and locking only touch strategies whose state differs,
 * so a second run changes nothing.
 */
using UnityEngine;

/// <summary>
/// A component which fixes stupid action step unlocks
/// </summary>
public class StrategyUnlockFixer : MonoBehaviour
{
	protected void Start()
	{
		MapManager mapManager = MapManager.Instance;

		foreach(MapLocation location in mapManager.Data.Locations)
		{
			int visitNo = location.NumVisits;

			for (int i = 0; i < visitNo; i++)
			{
				if (ShouldBeUnlocked(location, i))
				{
					UnlockStrategies(location, i);
				}
				else if ((mapManager.CurrentLocation != location) || (mapManager.CurrentVisit != i))
				{
					// Never lock the strategies that are going to be changed for this visit
					// Since that may have been specified in the YarnScript itself
					if (ShouldBeLocked(location, i))
					{
						LockStrategies(location, i);
					}
				}
			}
		}
	}

	private static bool ShouldBeUnlocked(MapLocation location, int visitIndex)
	{
		MapVisitState visitState = MapManager.Instance.State.GetVisitState(location, visitIndex);
		// Any single outcome is enough: a visit with Won = 0 and Lost = 0 but Left = 1 is
		// unlocked, while a visit with all counts at zero and not arrested falls through to the
		// locking branch.
		return visitState.Won > 0 ||
			visitState.Lost > 0 ||
			visitState.Caught > 0 ||
			visitState.Left > 0 ||
			visitState.Arrested;
	}

	private static bool ShouldBeLocked(MapLocation location, int visitIndex)
	{
		return !MapManager.Instance.State.GetReplay(location, visitIndex);
	}

	private static void UnlockStrategies(MapLocation location, int visitIndex)
	{
		StrategyManager strategyManager = StrategyManager.Instance;

		foreach(int id in location.GetStrategyUnlocks(visitIndex))
		{
			if (!strategyManager.IsUnlocked(id))
			{
				Debug.Log(string.Format("{0} {1}{2}", "[StrategyUnlockFixer] Unlocking strategy: #" + id + ":", location.SaveID, visitIndex));
				strategyManager.Unlock(id, true);
			}
		}
	}

	private static void LockStrategies(MapLocation location, int visitIndex)
	{
		StrategyManager strategyManager = StrategyManager.Instance;

		foreach (int id in location.GetStrategyUnlocks(visitIndex))
		{
			if (strategyManager.IsUnlocked(id))
			{
				Debug.Log(string.Format("{0} {1}{2}", "[StrategyUnlockFixer] Locking strategy: #" + id + ":", location.SaveID, visitIndex));
				strategyManager.Lock(id);
			}
		}
	}
}
