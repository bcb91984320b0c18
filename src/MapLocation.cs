/*
 * Describes one map location as an editor asset: an array of per-visit settings (scenes, opponent,
 * money, unlock and availability rules) read through index-based getters that give null, -1, 0 or
 * false for an index with no visit. At runtime it picks the highest unlocked visit as the next one
 * and loads that visit's first non-blank scene. It also derives a portrait state by combining
 * unlock flags with the win and loss counts held in MapManager's state. The visit indices here are
 * the same numbers MapState and MapManager use as visit IDs.
 */
using Fentafen.Localisation;
using System;
using System.Collections.Generic;
using Scenes;
using System.Linq;
using UnityEngine;

[GenerateVarType(typeof(MapLocation), addToCustomThings: false)]
[CreateAssetMenu(fileName = "New Map Location", menuName = "Map/Map Location")]
public class MapLocation : ScriptableObject
{
    /// <summary>
    /// Per-visit settings; a visit's position in m_Visits is its visit ID everywhere else.
    /// </summary>
    [Serializable]
    private class Visit
    {
        [Range(-1, 3)]
        public int Section = 0;
        public string ChapterScene;
        public string CarriageScene;
        public string LocationScene;
        public string MainScene;
        public Talker Character;
        public IntRef MinimumBet;
        public bool HasMoneyForCompletion;
        public IntRef MoneyForCompletion;
        public IntRef OpponentMoney;
        public bool CompletionRequirement = true;
        public BoolRef Unlocked;
        /// <summary>
        /// Compared with the recorded result in IsUnavailable; None means the visit never becomes
        /// unavailable because of its result.
        /// </summary>
        public MapVisitResult UnavailableIf = MapVisitResult.None;
        public bool AlwaysAvailable = false;
        public List<string> ExtraScenes;
        public string RevivalScene; // Override the revival scene for this visit, used for chapters
        public BoolRef PreventImmediateRevisit;
        public bool SecretUntilAvailable;
        public int[] StrategyUnlocks;
    }

    [SerializeField] private string m_SaveID = null;
    [SerializeField] private string m_MainName = null;
    [SerializeField] private string m_LocationName = null;
    [SerializeField] private string m_DialogueName = null;
    [SerializeField] private bool m_ExcludeFromMapWideChecks = false;
    [SerializeField] private Visit[] m_Visits = null;
    [SerializeField] private MapLocation m_Successor;

    public enum PortraitStates
    {
        Hidden,
        Locked,
        Mystery,
        Visible
    }

    protected void OnValidate()
    {
        // Do not allow ':' in the name, used to seperate location and visit in state
        if (this.name.Contains(":"))
            Debug.LogError("Name of map location cannot contain ':' character!");
    }

    //
    // Serialized Data
    //
    public string SaveID => m_SaveID;
    public string MainName => m_MainName;
    public string LocationName => m_LocationName;
    public string DialogueName => m_DialogueName;
    public int Section => GetSection(0);
    public int NumVisits => m_Visits.Length;
    public bool IsExcludedFromMapWideChecks => m_ExcludeFromMapWideChecks;
    public MapLocation Successor => m_Successor;

    /// <summary>
    /// Visit 0's value backs the Section property; -1 means the index has no visit, which
    /// LocationSectionID in MapManager keeps apart from its own -2 for a null location.
    /// </summary>
    public int GetSection(int visitID)
    {
        return this.GetVisit(visitID)?.Section ?? -1;
    }

    public string GetChapterScene(int visitID)
    {
        return this.GetVisit(visitID)?.ChapterScene;
    }

    public string GetCarriageScene(int visitID)
    {
        return this.GetVisit(visitID)?.CarriageScene;
    }

    public string GetLocationScene(int visitID)
    {
        return this.GetVisit(visitID)?.LocationScene;
    }

    public string GetMainScene(int visitID)
    {
        return this.GetVisit(visitID)?.MainScene;
    }

    public IEnumerable<string> GetExtraScenes(int visitID)
    {
        return this.GetVisit(visitID)?.ExtraScenes;
    }

    public string GetRevivalScene(int visitID)
    {
        Visit visit = this.GetVisit(visitID);
        // Only a missing visit index gives null; an existing visit always falls back to at least
        // its CarriageScene.
        if (visit == null)
        {
            return null;
        }

        // If a specific revival scene is specified, use that
        if (!string.IsNullOrEmpty(visit.RevivalScene))
        {
            return visit.RevivalScene;
        }
        // Otherwise default to the Carriage scene
        else
        {
            return visit.CarriageScene;
        }
    }

    public Talker GetCharacter(int visitID)
    {
        return this.GetVisit(visitID)?.Character;
    }

    public int GetMinimumBet(int visitID)
    {
        return this.GetVisit(visitID)?.MinimumBet;
    }

    /// <summary>
    /// Uses MoneyForCompletion only when HasMoneyForCompletion is ticked, otherwise the minimum
    /// bet. For example, HasMoneyForCompletion false with MinimumBet 50 gives 50. A missing visit
    /// gives 0.
    /// </summary>
    public int GetMoneyForCompletion(int visitID)
    {
        Visit visit = this.GetVisit(visitID);
        return visit != null ? (visit.HasMoneyForCompletion ? visit.MoneyForCompletion : visit.MinimumBet) : 0;
    }

    public int GetOpponentMoney(int visitID)
    {
        return this.GetVisit(visitID)?.OpponentMoney;
    }

    public bool GetCompletionRequirement(int visitID)
    {
        return this.GetVisit(visitID)?.CompletionRequirement ?? false;
    }

    public bool IsUnlocked(int visitID)
    {
        return this.GetVisit(visitID)?.Unlocked ?? false;
    }

    /// <summary>
    /// Returns true only when the visit exists, is not AlwaysAvailable, and its UnavailableIf
    /// shares at least one flag with the result. Example: UnavailableIf Won|Caught with result Lost
    /// gives false; with result Won|Lost the Won bits overlap and it gives true.
    /// </summary>
    public bool IsUnavailable(int visitID, MapVisitResult result)
    {
        Visit visit = this.GetVisit(visitID);
        if (visit == null)
        {
            return false;
        }

        // AlwaysAvailable wins over any UnavailableIf flags.
        if (visit.AlwaysAvailable)
        {
            return false;
        }

        // A visit with no UnavailableIf flags is never unavailable, whatever its result is.
        if (visit.UnavailableIf == MapVisitResult.None)
        {
            return false;
        }

        if ((visit.UnavailableIf & result) != MapVisitResult.None)
        {
            return true;
        }

        return false;
    }

    public bool CanRevisitImmediately(int visitID)
    {
        return !this.GetVisit(visitID).PreventImmediateRevisit;
    }

    public bool IsSecretUntilUnlocked(int visitID)
    {
        return this.GetVisit(visitID)?.SecretUntilAvailable ?? false;
    }

    public IEnumerable<int> GetStrategyUnlocks(int visitID)
    {
        return this.GetVisit(visitID)?.StrategyUnlocks ?? Enumerable.Empty<int>();
    }

    //
    // Runtime Data & Logic
    //
    public int NextVisitIndex
    {
        // Scans from the last visit down and returns the highest index whose Unlocked is true, so
        // unlocking a later visit supersedes earlier ones. With visits 0 and 1 unlocked and 2
        // locked it returns 1; with none unlocked it returns -1.
        get
        {
            for (int i = m_Visits.Length - 1; i >= 0; i--)
            {
                if (m_Visits[i].Unlocked)
                {
                    return i;
                }
            }

            return -1;
        }
    }

    public void DoNextVisit()
    {
        // ElementAtOrDefault turns the -1 from NextVisitIndex into null instead of throwing.
        Visit visit = m_Visits.ElementAtOrDefault(NextVisitIndex);
        if (visit == null)
        {
            Debug.LogError("Tried to visit " + name + " but no visits unlocked.");
            return;
        }

        // Tries ChapterScene, then CarriageScene, LocationScene and MainScene, taking the first
        // that is not null, empty or whitespace.
        string scene = visit.ChapterScene;
        if (string.IsNullOrWhiteSpace(scene))
        {
            scene = visit.CarriageScene;
        }

        if (string.IsNullOrWhiteSpace(scene))
        {
            scene = visit.LocationScene;
        }

        if (string.IsNullOrWhiteSpace(scene))
        {
            scene = visit.MainScene;
        }

        SceneLoadManager.Instance.LoadScene(scene);
    }

    /// <summary>
    /// An index at or beyond NumVisits is Hidden. A locked visit is Hidden if marked secret,
    /// otherwise Locked. An unlocked visit with no wins and no losses is Mystery; anything else is
    /// Visible. Caught, left and died counts do not make a visit count as completed here. A
    /// negative index reads as not unlocked and not secret, so it gives Locked.
    /// </summary>
    public PortraitStates GetPortraitState(int visitID)
    {
        if (visitID >= NumVisits)
        {
            return PortraitStates.Hidden;
        }

        bool isLocked = !IsUnlocked(visitID);
        bool isSecretUntilUnlocked = IsSecretUntilUnlocked(visitID);
        if (isLocked && isSecretUntilUnlocked)
        {
            return PortraitStates.Hidden;
        }
        else if (isLocked)
        {
            return PortraitStates.Locked;
        }

        // Reads through the MapManager singleton, so that asset must be loadable when portraits
        // are evaluated.
        MapVisitState state = MapManager.Instance.State.GetVisitState(this, visitID);
        bool isCompleted = (state.Won + state.Lost) > 0;
        if (!isCompleted)
        {
            return PortraitStates.Mystery;
        }

        return PortraitStates.Visible;
    }

    /// <summary>
    /// ElementAtOrDefault gives null for negative or too-large indices, which is what lets every
    /// getter above fall back through ?. and ??.
    /// </summary>
    private Visit GetVisit(int index)
    {
        return m_Visits.ElementAtOrDefault(index);
    }
}
