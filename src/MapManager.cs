/*
 * Singleton asset that owns the live MapState; it is loaded lazily from Resources and reset before
 * the first scene loads. It answers map-wide questions (completion ratio, whether any location has
 * an available next visit, the cheapest such visit) by walking MapData's locations and combining
 * each location's settings with recorded visit states. It saves and loads those states through
 * SaveSystem, under keys built from each location's SaveID and visit index. The player's current
 * and last location are kept in serialized variable assets rather than in MapState. Replacing the
 * state rewires its Changed event so that StateChanged keeps firing, and static expression
 * functions give read-only access.
 */
using Fentafen.Localisation;
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "Map Manager", menuName = "Map/Map Manager")]
public class MapManager : ScriptableObject
{
    // Singleton
    private static MapManager ms_Instance = null;
    private const string PATH = "Map Manager";

    /// <summary>
    /// Runs before the first scene loads. It forces the asset to load and gives it a fresh state
    /// with the Tavern entry before anything reads the map.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void InitializeInputManager()
    {
        Instance.Ref()?.Initialise();
    }

    public static MapManager Instance
    {
        get
        {
            // Loaded from a Resources asset named by PATH and cached. If no such asset exists,
            // Resources.Load returns null and the load is retried on the next access, which is why
            // callers go through Ref()?.
            if (ms_Instance == null)
            {
                ms_Instance = Resources.Load<MapManager>(PATH);
            }

            return ms_Instance;
        }
    }

    /// <summary>
    /// Starts with an empty delegate so it can be invoked without a null check.
    /// </summary>
    public event Action StateChanged = delegate { };

    [Header("Settings")]
    [SerializeField] private MapLocationVar m_CurrentLocation = null;
    [SerializeField] private IntVar m_CurrentVisit = null;
    [SerializeField] private MapLocationVar m_LastLocation = null;
    [SerializeField] private IntVar m_LastVisit = null;
    [SerializeField] private MapData m_Data = null;

    [SerializeField] private MapLocation m_CascarotCamp = null;
    [SerializeField] private MapLocation m_Tavern = null;

    /// <summary>
    /// ResetState and ResetAfterDeath replace this object rather than clear it, so code holding an
    /// earlier reference keeps the old one.
    /// </summary>
    private MapState m_State = new MapState();

    public MapData Data => m_Data;
    public MapState State => m_State;

    public MapLocation CurrentLocation => m_CurrentLocation.Ref()?.value;
    /// <summary>
    /// -1 stands for no visit when the variable asset does not resolve.
    /// </summary>
    public int CurrentVisit => m_CurrentVisit.Ref()?.value ?? -1;

    public MapLocation LastLocation => m_LastLocation.Ref()?.value;
    public int LastVisit => m_LastVisit.Ref()?.value ?? -1;

    /// <summary>
    /// Counts only visits whose CompletionRequirement is set, and treats one as done when it has at
    /// least one win. Example: three required visits with two won gives 2/3, about 0.667.
    /// </summary>
    public float GetCompletion()
    {
        int wins = 0;
        int visits = 0;

        foreach (MapLocation location in m_Data.Locations)
        {
            for (int i = 0; i < location.NumVisits; i++)
            {
                if (!location.GetCompletionRequirement(i))
                {
                    continue;
                }

                visits++;
                if (GetWinCount(location, i) > 0)
                {
                    wins++;
                }
            }
        }

        // No possible visits! Don't show progress
        if (visits == 0)
        {
            return 1.0f;
        }

        // The float cast avoids integer division, which would give 0 for any partial ratio.
        return (wins / (float)visits);
    }

    /// <summary>
    /// Writes straight into the variable assets, so the value survives CreateNewState;
    /// MapState.SetLastLocation routes here.
    /// </summary>
    public void SetLastLocation(MapLocation location, int visitID)
    {
        m_LastLocation.value = location;
        m_LastVisit.value = visitID;
    }

    /// <summary>
    /// True as soon as one location qualifies: it is not excluded, its visit 0 is unlocked, and its
    /// next visit is not made unavailable by its recorded result. Because visit 0 is unlocked,
    /// NextVisitIndex is at least 0 here.
    /// </summary>
    public bool AreAnyVisitsAvailable()
    {
        foreach (MapLocation location in Data.Locations)
        {
            if (location.IsExcludedFromMapWideChecks)
            {
                continue;
            }

            if (!location.IsUnlocked(0))
            {
                continue;
            }

            int visitID = location.NextVisitIndex;
            MapVisitResult result = m_State.GetVisitResult(location, visitID);
            if (location.IsUnavailable(visitID, result))
            {
                continue;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Applies the same filters as AreAnyVisitsAvailable and keeps the lowest minimum bet. Ties
    /// keep the earlier location because the comparison is strict. With no qualifying location it
    /// returns (-1, null, -1).
    /// </summary>
    public (int cost, MapLocation location, int visitID) GetCheapestAvailableVisitData()
    {
        int cost = -1;
        MapLocation cheapestLocation = null;
        int visitID = -1;

        foreach (MapLocation location in Data.Locations)
        {
            if (location.IsExcludedFromMapWideChecks)
            {
                continue;
            }

            if (!location.IsUnlocked(0))
            {
                continue;
            }

            int nextVisit = location.NextVisitIndex;
            MapVisitResult result = m_State.GetVisitResult(location, nextVisit);
            if (location.IsUnavailable(nextVisit, result))
            {
                continue;
            }

            int minBet = location.GetMinimumBet(nextVisit);
            // A cost of -1 marks that nothing has been found yet, so the first qualifying visit is
            // always taken.
            if (cost < 0)
            {
                cost = minBet;
                cheapestLocation = location;
                visitID = nextVisit;
                continue;
            }

            if (minBet < cost)
            {
                cost = minBet;
                cheapestLocation = location;
                visitID = nextVisit;
                continue;
            }
        }

        return (cost, cheapestLocation, visitID);
    }

    /// <summary>
    /// These read through MapState.GetVisitState, so an unknown location or visit gives 0, false or
    /// 0f.
    /// </summary>
    public int GetWinCount(MapLocation location, int visitID)
    {
        return m_State.GetVisitState(location, visitID).Won;
    }

    public int GetLossCount(MapLocation location, int visitID)
    {
        return m_State.GetVisitState(location, visitID).Lost;
    }

    public int GetCaughtCount(MapLocation location, int visitID)
    {
        return m_State.GetVisitState(location, visitID).Caught;
    }

    public int GetDeathCount(MapLocation location, int visitID)
    {
        return m_State.GetVisitState(location, visitID).Died;
    }

    public int GetTotalVisitCount(MapLocation location, int visitID)
    {
        return m_State.GetVisitState(location, visitID).Total;
    }

    public bool GetArrested(MapLocation location, int visitID)
    {
        return m_State.GetVisitState(location, visitID).Arrested;
    }

    public float GetPersistedSuspicion(MapLocation location, int visitID)
    {
        return m_State.GetVisitState(location, visitID).PersistedSuspicion;
    }

    /// <summary>
    /// CreateNewState drops every visit record and replay flag. The Tavern's visit 0 then gets an
    /// all-zero entry and becomes the last location.
    /// </summary>
    public void ResetState()
    {
        CreateNewState();

        // Tavern is always visited
        m_State.SetVisitState(m_Tavern, 0, new MapVisitState());
        m_State.SetLastLocation(m_Tavern, 0);
    }

    /// <summary>
    /// Like ResetState, but it keeps the same MapState object and its replay flags and clears only
    /// the visit records.
    /// </summary>
    public void ResetStateButRetainReplays()
    {
        CreateNewStateButRetainReplays();

        // Tavern is always visited
        m_State.SetVisitState(m_Tavern, 0, new MapVisitState());
        m_State.SetLastLocation(m_Tavern, 0);
    }

    /// <summary>
    /// Both record calls also set replay flags, and the win at the camp also calls the journal's
    /// UnlockByVisit for that visit.
    /// </summary>
    public void ResetAfterDeath()
    {
        CreateNewState();

        // Death resets to just after the intro (Tavern -> Camp)
        m_State.RecordVisitCaught(m_Tavern, 0);
        m_State.RecordVisitWin(m_CascarotCamp, 0);
        m_State.SetLastLocation(m_CascarotCamp, 0);
    }

    /// <summary>
    /// Writes every visit of every location, including all-zero ones, but writes a replay key only
    /// when the flag is true. Because keys use SaveID and visit index, renaming a SaveID or
    /// reordering a location's visits changes which saved record a visit reads back.
    /// </summary>
    public void Save()
    {
        foreach (MapLocation location in Data.Locations)
        {
            for (int i = 0; i < location.NumVisits; i++)
            {
                SaveSystem.Write($"map.history.{location.SaveID}.visit{i}", m_State.GetVisitState(location, i));

                bool isReplay = m_State.GetReplay(location, i);
                if (isReplay)
                {
                    SaveSystem.WriteBool($"map.replay.{location.SaveID}.visit{i}", true);
                }
            }
        }

        SaveSystem.WriteString("map.player_location", m_State.LastLocation.Ref()?.SaveID);
        SaveSystem.WriteInt("map.player_visit", m_State.LastVisit);
    }

    /// <summary>
    /// ResetState runs first, so the Tavern defaults and a freshly wired Changed handler exist;
    /// then every visit record and replay flag is overwritten from the save. Each SetVisitState
    /// raises Changed, so listeners fire once per visit read.
    /// </summary>
    public void Load()
    {
        ResetState();


        foreach (MapLocation location in Data.Locations)
        {
            for (int i = 0; i < location.NumVisits; i++)
            {
                MapVisitState locationState = SaveSystem.Read<MapVisitState>($"map.history.{location.SaveID}.visit{i}");
                m_State.SetVisitState(location, i, locationState);

                // Replay state
                bool isReplay = SaveSystem.ReadBool($"map.replay.{location.SaveID}.visit{i}");
                m_State.SetReplay(location, i, isReplay);
            }
        }

        // Player Location
        string playerLocationSaveID = SaveSystem.ReadString("map.player_location");
        int playerVisitID = SaveSystem.ReadInt("map.player_visit");
        // The saved SaveID is turned back into an asset through MapData.GetLocationBySaveID.
        m_State.SetLastLocation(Data.GetLocationBySaveID(playerLocationSaveID), playerVisitID);
    }

    private void Initialise()
    {
        ResetState();
    }

    /// <summary>
    /// Unsubscribing before the replacement stops the old state from still forwarding into
    /// StateChanged.
    /// </summary>
    private void CreateNewState()
    {
        if (m_State != null)
        {
            m_State.Changed -= State_Changed;
        }

        m_State = new MapState();
        m_State.Changed += State_Changed;
    }

    /// <summary>
    /// Keeps the same instance so its replay flags survive. The handler is removed and re-added so
    /// it stays subscribed exactly once.
    /// </summary>
    private void CreateNewStateButRetainReplays()
    {
        if (m_State != null)
        {
            m_State.Changed -= State_Changed;
            m_State.ResetVisits();
        }
        else
        {
            m_State = new MapState();
        }

        m_State.Changed += State_Changed;
    }

    private void State_Changed()
    {
        StateChanged();
    }

    //
    // Exposed Expression Functions
    //
#region Exposed Expression Functions

    [ExposedFunction("Map/Location Has History", null)]
    private static bool LocationHasHistory(MapLocation location, IntRef visitID, MapVisitHistoryRef history)
    {
        MapVisitResult result = Instance.Ref()?.State?.GetVisitResult(location, visitID) ?? MapVisitResult.None; // if null, returns the None value
        // Bitwise test that is true when any flag in history was recorded. Example: history
        // Won|Lost against a result of Lost gives true; against Caught it gives false.
        return ((int)result & (int)(MapVisitResult)history) != 0;
    }

    [ExposedFunction("Map/Location Section ID", null)]
    private static int LocationSectionID(MapLocationRef location)
    {
        // -2 marks a null location, separate from the -1 that GetSection returns for a missing
        // visit.
        if (location.value == null)
        {
            return -2;
        }

        return location.value.Section;
    }

    [ExposedFunction("Map/Visit Is Unlocked", null)]
    private static bool VisitIsUnlocked(MapLocation location, IntRef visitID)
    {
        return location.IsUnlocked(visitID);
    }

    [ExposedFunction("Map/Visit Opponent Money", null)]
    private static int VisitOpponentMoney(MapLocationRef location, IntRef visitID)
    {
        return location.value.Ref()?.GetOpponentMoney(visitID) ?? 0;
    }

    [ExposedFunction("Map/Visit Opponent Talker", null)]
    private static Talker VisitOpponentTalker(MapLocationRef location, IntRef visitID)
    {
        return location.value.Ref()?.GetCharacter(visitID);
    }

    [ExposedFunction("Map/Visit Minimum Bet", null)]
    private static int VisitMinimumBet(MapLocationRef location, IntRef visitID)
    {
        return location.value.Ref()?.GetMinimumBet(visitID) ?? 0;
    }

    [ExposedFunction("Map/Money For Completion", null)]
    private static int VisitMoneyForCompletion(MapLocationRef location, IntRef visitID)
    {
        return location.value.Ref()?.GetMoneyForCompletion(visitID) ?? 0;
    }

    [ExposedFunction("Map/Cost Of Cheapest Visit", null)]
    private static int CostOfCheapestVisit()
    {
        // A manager with no qualifying visit gives -1 here; 0 comes only when the manager itself
        // is unavailable.
        return Instance.Ref()?.GetCheapestAvailableVisitData().cost ?? 0;
    }

    [ExposedFunction("Map/Is Any Available Visits", null)]
    private static bool IsAnyAvailableVisits()
    {
        return Instance.Ref()?.AreAnyVisitsAvailable() ?? false;
    }

    [ExposedFunction("Map/Win Count", null)]
    private static int WinCount(MapLocationRef location, IntRef visitID)
    {
        return Instance.Ref()?.GetWinCount(location, visitID) ?? 0;
    }

    [ExposedFunction("Map/Loss Count", null)]
    private static int LossCount(MapLocationRef location, IntRef visitID)
    {
        return Instance.Ref()?.GetLossCount(location, visitID) ?? 0;
    }

    [ExposedFunction("Map/Caught Count", null)]
    private static int CaughtCount(MapLocationRef location, IntRef visitID)
    {
        return Instance.Ref()?.GetCaughtCount(location, visitID) ?? 0;
    }

    [ExposedFunction("Map/Death Count", null)]
    private static int DeathCount(MapLocationRef location, IntRef visitID)
    {
        return Instance.Ref()?.GetDeathCount(location, visitID) ?? 0;
    }

    [ExposedFunction("Map/Total Visit Count", null)]
    private static int TotalVisitCount(MapLocationRef location, IntRef visitID)
    {
        return Instance.Ref()?.GetTotalVisitCount(location, visitID) ?? 0;
    }

    [ExposedFunction("Map/Location Dialogue Name", null)]
    private static string LocationDialogueName(MapLocationRef location)
    {
        LocalisationManager.Instance.GetText(location.value.Ref()?.DialogueName, out string _, out string dialogueName);
        return dialogueName;
    }

    [ExposedFunction("Map/Location Arrested", null)]
    private static bool LocationArrested(MapLocationRef location, IntRef visitID)
    {
        return Instance.Ref()?.GetArrested(location, visitID) ?? false;
    }

    [ExposedFunction("Map/Persisted Suspicion", null)]
    private static float PersistedSuspicion(MapLocationRef location, IntRef visitID)
    {
        return Instance.Ref()?.GetPersistedSuspicion(location, visitID) ?? 0f;
    }

#endregion
}
