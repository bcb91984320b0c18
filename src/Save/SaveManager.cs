/*
 * Saves and restores game state in three tiers held in the current slot. Campaign saves hold
 * global variables, map and journal. Scene saves add the active scene name. Snapshots add the
 * mini-scene, scene variables, sync and phase events, running directions, per-object state,
 * dialogue visit counts and music. Every save also rewrites three slot-wide JSON files for
 * strategies, map replays and achievements. Loading runs as a coroutine on a persistent helper
 * object: it tries save IDs in priority order, resets the game, reads global state, loads the
 * scene and waits for it, reads scene state for snapshots, then resumes directions. Throughout,
 * BoolVar flags and the prohibit flags expose the current phase to other systems.
 */
#define LOGGING

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Achievements;
using DirectorSystem;
using Journal;
using Fentafen.Audio;
using Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

namespace Save {
  [CreateAssetMenu(fileName = "Save Manager", menuName = "Save/Save Manager", order = 0)]
  public class SaveManager : ScriptableObject {
    /// <summary>
    /// Resources path used by Instance. The asset must sit in a Resources folder under this name;
    /// otherwise Instance is null and every Instance.Ref()?. call here does nothing.
    /// </summary>
    private const string PATH = "Save Manager";
    /// <summary>
    /// Cached singleton. SaveSlots_Committing reads this field directly, so it stays inert until
    /// Instance has been accessed once, which InitializeInputManager does before the first scene.
    /// </summary>
    private static SaveManager ms_Instance;

    /// <summary>
    /// Runs before the first scene loads. It touches Instance so the asset is loaded, creates the
    /// coroutine host, and hooks the commit and quit events.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void InitializeInputManager() {
      Instance.Ref()?.Initialise();

      // Load hands its coroutine to this host, so calling Load before this line has run would
      // dereference a null field.
      ms_GameObject = new GameObject("[Save Manager GO]").AddComponent<SaveManagerGO>();
      // Keeps the host alive across the scene changes that Load_Coroutine triggers itself;
      // destroying the host would stop the coroutine partway through.
      DontDestroyOnLoad(ms_GameObject);

      // Removing the handler before adding it keeps a single subscription if this method runs more
      // than once in a process.
      SaveSlots.Committing -= SaveSlots_Committing;
      SaveSlots.Committing += SaveSlots_Committing;

      // Quitting commits the slot, the same as the public Commit.
      Application.quitting -= Application_Quitting;
      Application.quitting += Application_Quitting;
    }

    public static SaveManager Instance {
      get {
        // Unity's overloaded == also treats a destroyed asset as null, so the asset is reloaded
        // from Resources in that case too.
        if (ms_Instance == null) {
          ms_Instance = Resources.Load<SaveManager>(PATH);
        }

        return ms_Instance;
      }
    }

    /// <summary>
    /// Resources reset by ResetGame before each load and by the restart paths.
    /// </summary>
    [SerializeField] private VarAssetTypeManager m_VarAssets;
    [SerializeField] private StrategyManager     m_StrategyManager;
    [SerializeField] private SuspicionSystem     m_Suspicion;

    /// <summary>
    /// Raised from SaveSlots_Committing whenever SaveSlots signals a commit.
    /// </summary>
    [SerializeField] private GameEvent m_Committing;

    /// <summary>
    /// Set only for the duration of Save.
    /// </summary>
    [SerializeField] private BoolVar   m_IsSaving;
    [SerializeField] private BoolVar   m_IsLoading;
    [SerializeField] private BoolVar   m_IsLoadingSnapshot;
    /// <summary>
    /// True only while DirectorController.ResumeDirections runs at the end of a successful load.
    /// </summary>
    [SerializeField] private BoolVar   m_IsResumingAfterLoad;
    /// <summary>
    /// Set at the start of each load attempt and cleared two seconds after the load finishes or
    /// falls back.
    /// </summary>
    [SerializeField] private BoolVar   m_IsRecentlyLoaded;
    /// <summary>
    /// Any entry that is true blocks CanAutoSave. These variables are also excluded from the
    /// generic variable save and load by IsIgnoredVar.
    /// </summary>
    [SerializeField] private BoolVar[] m_PreventAutoSave;

    [SerializeField] private BoolVar       m_CompletedGameVar;
    /// <summary>
    /// Receives a copy of m_CompletedGameVar after each successful load, when both are assigned.
    /// </summary>
    [SerializeField] private BoolVar       m_LoadCompletedGameVar;

    /// <summary>
    /// Priority order, newest tier first. GetAutoSaveID, HasAnySaves and the delete methods all
    /// walk this array.
    /// </summary>
    private static readonly string[] ms_SaveIDs = {
      SAVEID_SNAPSHOT,
      SAVEID_SCENE,
      SAVEID_CAMPAIGN
    };

    /// <summary>
    /// These three flags change only inside Load_Coroutine and LoadSceneState; other systems read
    /// them through the public properties below.
    /// </summary>
    private bool m_ProhibitGlobalStateWrites;
    private bool m_ProhibitGlobalStateReads;
    private bool m_ProhibitSceneStateReads;

    public static string CampaignSaveID { get { return SAVEID_CAMPAIGN; } }
    public static string SceneSaveID    { get { return SAVEID_SCENE; } }
    public static string SnapshotSaveID { get { return SAVEID_SNAPSHOT; } }

    public bool IsSaving              { get { return m_IsSaving; } }
    public bool IsLoading             { get { return m_IsLoading; } }
    public bool IsResumingAfterLoad   { get { return m_IsResumingAfterLoad; } }
    /// <summary>
    /// For example, while a load is running or a BoolVar in m_PreventAutoSave is true, this returns
    /// false even if no save is in progress.
    /// </summary>
    public bool CanAutoSave           { get { return !IsLoading && !IsResumingAfterLoad && !IsSaving && !DirectorController.IsStartingUp && !AnyPreventAutoSave; } }
    public bool IsLoadingSnapshot     { get { return m_IsLoadingSnapshot; } }
    public bool ProhibitGlobalStateWrites { get { return m_ProhibitGlobalStateWrites; } }
    public bool ProhibitGlobalStateReads  { get { return m_ProhibitGlobalStateReads; } }
    public bool ProhibitSceneStateReads   { get { return m_ProhibitSceneStateReads; } }

    /// <summary>
    /// Filled by ReadDirector during a snapshot load and cleared at the start of each load attempt.
    /// It is not cleared after the resume, so it still holds the last load's directions.
    /// </summary>
    public IEnumerable<Direction> DirectionsToResume { get { return m_DirectionsToResume; } }
    public IEnumerable<Sequence> SequencesToResume { get { return m_DirectionsToResume.Select(d => d.Sequence); } }

    public bool IsSequenceToBeResumed( Sequence sequence ) {
      return m_DirectionsToResume.Any(d => d.Sequence == sequence);
    }

    /// <summary>
    /// The empty default handler lets the event be invoked without checking for subscribers.
    /// </summary>
    public event Action OnSnapshotLoadComplete = () => { };

    public void Commit() {
      SaveSlots.Commit();
    }

    /// <summary>
    /// Counts only the three autosave files. HasAnyFiles below also counts the slot-wide .dat
    /// files.
    /// </summary>
    public bool HasAnySaves( int slotID ) {
      return SaveSlots.IsValidSlotID(slotID) && ms_SaveIDs.Any(saveID => SaveSlots.FileExists(slotID, saveID));
    }

    public bool HasAnyFiles( int slotID ) {
      return SaveSlots.IsValidSlotID(slotID) && SaveSlots.GetFilenames(slotID).Any();
    }

    public bool HasAnyFiles() {
      // Checks slots 0 through NumSlots - 1 and stops at the first slot that has any file.
      for ( int i = 0; i < SaveSystem.NumSlots; ++i ) {
        if ( HasAnyFiles(i) ) { return true; }
      }
      return false;
    }

    public bool IsCompleted( int slotID ) {
      return SaveSystem.FileExists(FILENAME_HASCOMPLETED);
    }

    /// <summary>
    /// Reads the header keys that Save writes, without loading any game state. It temporarily
    /// points SaveSystem at slotID and restores the previous slot before returning. The out values
    /// keep their defaults when saveID is blank or the save has no type. The return value is true
    /// only when the header was read.
    /// </summary>
    public bool GetMetadata( int slotID, string saveID, out string locationID, out int visitID, out int money, out DateTime timestamp, out bool isCompleted ) {
      bool success = false;
      locationID = null;
      visitID = -1;
      money = 0;
      timestamp = DateTime.MinValue;
      isCompleted = false;

      // Remembers the caller's slot so it can be restored at the end.
      int slot = SaveSystem.SlotID;
      SaveSystem.SetSlotID(slotID);

      bool hasCompleted = SaveSystem.FileExists(FILENAME_HASCOMPLETED);
      bool gameCompleted = false;
      if ( !string.IsNullOrWhiteSpace(saveID) ) {
        // A blank type from BeginLoad is treated as no readable save, and the header is then not
        // read.
        string type = SaveSystem.BeginLoad(saveID);
        if ( !string.IsNullOrWhiteSpace(type) ) {
          // Stored as DateTime.Now.Ticks by Save, so this is local time.
          timestamp = new DateTime(SaveSystem.ReadLong(KEY_TIMESTAMP));

          locationID = SaveSystem.ReadString(KEY_LOCATION);
          visitID = SaveSystem.ReadInt(KEY_VISIT);

          money = SaveSystem.ReadInt(KEY_MONEY);

          gameCompleted = SaveSystem.ReadBool(KEY_COMPLETED);

          success = true;
        }
        // EndLoad runs whenever BeginLoad ran, even when the type was blank.
        SaveSystem.EndLoad(saveID);
      }

      // Side effect on the target slot: a save marked completed creates the HasCompleted marker.
      // For example, gameCompleted true with no marker writes the marker, and isCompleted is true
      // on this call and every later one.
      if ( gameCompleted && !hasCompleted ) {
        SaveSystem.WriteFile(FILENAME_HASCOMPLETED, "");
      }

      isCompleted = gameCompleted || hasCompleted;

      SaveSystem.SetSlotID(slot);
      return success;
    }

    /// <summary>
    /// Writes the campaign save, then deletes the default scene and snapshot files. Load tries
    /// those first, so the next Load falls through to this campaign save.
    /// </summary>
    public void SaveCampaign( string saveID = null ) 
    {
      string filename = string.IsNullOrWhiteSpace(saveID) ? SAVEID_CAMPAIGN : saveID;
      Save(filename, SaveTypes.Campaign);
      SaveSystem.DeleteFiles(SAVEID_SCENE, SAVEID_SNAPSHOT);
      SaveSlots.Commit();
    }

    /// <summary>
    /// Deletes only the snapshot, so the campaign file stays as a fallback behind this scene save.
    /// </summary>
    public void SaveScene( string saveID = null ) 
    {
      string filename = string.IsNullOrWhiteSpace(saveID) ? SAVEID_SCENE : saveID;
      Save(filename, SaveTypes.Scene);
      SaveSystem.DeleteFiles(SAVEID_SNAPSHOT);
      SaveSlots.Commit();
    }

    /// <summary>
    /// No deletion and no commit. The snapshot stays pending until something commits: Commit, a
    /// campaign or scene save, a reset, a delete, or quitting.
    /// </summary>
    public void SaveSnapshot( string saveID = null ) 
    {
      string filename = string.IsNullOrWhiteSpace(saveID) ? SAVEID_SNAPSHOT : saveID;
      Save(filename, SaveTypes.Snapshot);
    }

    /// <summary>
    /// Applies the slot-wide strategy, replay and achievement files. Load_Coroutine does not call
    /// this, so it has to be invoked separately.
    /// </summary>
    public void LoadSlotData() {
      ReadStrategiesFile();
      ReadMapReplaysFile();
      ReadAchievementsFile();
    }

    public void Load() {
      Load(SAVEID_SNAPSHOT, SAVEID_SCENE, SAVEID_CAMPAIGN);
    }

    public void LoadFromScene()    { 
      Load(SAVEID_SCENE, SAVEID_CAMPAIGN);
    }

    public void LoadFromCampaign() {
      Load(SAVEID_CAMPAIGN);
    }

    /// <summary>
    /// Returns at once. The load completes over several frames, and IsLoading and the related flags
    /// show its progress.
    /// </summary>
    public void Load( params string[] saveIDs ) {
      ms_GameObject.Run(Load_Coroutine(saveIDs));
    }

    public string GetAutoSaveID( int slotID ) {
      if ( SaveSlots.IsValidSlotID(slotID) ) {
        // Returns the first existing file in priority order (snapshot, then scene, then campaign),
        // or null when none exists or slotID is invalid.
        for ( int i = 0; i < ms_SaveIDs.Length; ++i ) {
          string saveID = ms_SaveIDs[i];

          if ( SaveSlots.FileExists(slotID, saveID) ) {
            return saveID;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Calls are compiled in only where LOGGING is defined. The #define at the top of this file
    /// enables them here.
    /// </summary>
    [System.Diagnostics.Conditional("LOGGING")]
    private static void Log( string text, UnityEngine.Object context = null ) {
      Debug.Log("<color=white>[" + nameof(SaveManager) + "] " + text + "</color>", context);
    }

    /// <summary>
    /// VERBOSE is not defined in this file, so calls to LogVerbose made here are removed at compile
    /// time.
    /// </summary>
    [System.Diagnostics.Conditional("VERBOSE")]
    private static void LogVerbose( string text, UnityEngine.Object context = null ) {
      Log(text, context);
    }

    /// <summary>
    /// Not conditional, so errors are always logged.
    /// </summary>
    private static void LogError( string text, UnityEngine.Object context = null ) {
      Debug.LogError("<color=red>[" + nameof(SaveManager) + "] " + text + "</color>", context);
    }

    /// <summary>
    /// These names serve both as file names and as save IDs.
    /// </summary>
    private const string SAVEID_CAMPAIGN = "Campaign.sav";
    private const string SAVEID_SCENE    = "Scene.sav";
    private const string SAVEID_SNAPSHOT = "Autosave.sav";

    /// <summary>
    /// Slot-wide files that every save rewrites, whatever its tier.
    /// </summary>
    private const string FILENAME_ACHIEVEMENTS = "Achievements.dat";
    private const string FILENAME_HASCOMPLETED = "HasCompleted.dat";
    private const string FILENAME_MAPREPLAYS = "MapReplays.dat";
    private const string FILENAME_STRATEGIES = "Strategies.dat";
    /// <summary>
    /// Key that GetMetadata reads from a save to decide whether it is a completed game.
    /// </summary>
    private const string KEY_COMPLETED = "var.completed_game";
    private const string KEY_DIRECTOR = "director";
    private const string KEY_JOURNAL = "journal";
    private const string KEY_LOCATION = "location";
    private const string KEY_MINISCENE_ACTIVE = "miniscene.active";
    private const string KEY_MONEY = "money";
    private const string KEY_MUSIC = "music";
    private const string KEY_PHASE_EVENTS = "phase_events";
    private const string KEY_SCENE_ACTIVE = "scene.active";
    private const string KEY_SYNC_EVENTS = "sync_events";
    private const string KEY_TIMESTAMP = "timestamp";
    private const string KEY_TYPE = "type";
    private const string KEY_VISIT = "visit";

    private static SaveManagerGO ms_GameObject;

    [SerializeField] private VarAssetType m_GlobalVars = null;
    [SerializeField] private VarAssetType m_SceneVars = null;
    [SerializeField] private GameObjectVar m_ActiveMiniScene;
    [SerializeField] private IntVar   m_PlayerMoney;

    /// <summary>
    /// A set, so a direction found twice is stored once.
    /// </summary>
    private readonly HashSet<Direction> m_DirectionsToResume = new HashSet<Direction>();

    /// <summary>
    /// None is what LoadSaveType yields for an unreadable type. Save writes the other names in
    /// lower case.
    /// </summary>
    private enum SaveTypes {
      None,
      Campaign,
      Scene,
      Snapshot
    }

    /// <summary>
    /// Deletes every file in the slot, including the .dat files and the completion marker, then
    /// commits.
    /// </summary>
    public void ResetSlot( int slotID ) {
      Log(string.Format("{0}: {1}={2}", nameof(ResetSlot), nameof(slotID), slotID));

      SaveSlots.DeleteAllFiles(slotID);
      SaveSlots.Commit();
    }

    /// <summary>
    /// Resets variables to their new-game values, then each subsystem. Ref()?. skips subsystems
    /// that are absent. It always returns true so Load_Coroutine can fold it into its success flag
    /// with &amp;=.
    /// </summary>
    public bool ResetGame() { 
      Log(nameof(ResetGame));

      m_VarAssets.NewGameReset();

      MapManager.Instance.Ref()?.ResetState();
      DirectorController.Instance.Ref()?.Reset();
      m_StrategyManager.Ref()?.Reset();
      m_Suspicion.Ref()?.ResetTargetSuspicion();
      JournalManager.Instance.Ref()?.ResetState();

      return true;
    }

    /// <summary>
    /// Differs from ResetGame: the map keeps its replays, and strategies and the journal are not
    /// reset.
    /// </summary>
    public bool ResetGameAfterCompletion() {
      Log(nameof(ResetGameAfterCompletion));

      m_VarAssets.NewGameReset();

      MapManager.Instance.Ref()?.ResetStateButRetainReplays();
      DirectorController.Instance.Ref()?.Reset();
      m_Suspicion.Ref()?.ResetTargetSuspicion();

      return true;
    }

    /// <summary>
    /// Wrapper class so the ID list can go through JsonUtility, which needs a serializable object
    /// at the top level.
    /// </summary>
    [Serializable]
    private class AchievementsState {
      public List<int> Achievements = new List<int>();
    }

    /// <summary>
    /// Any exception is logged and swallowed, so a failing achievements write does not stop the
    /// rest of Save.
    /// </summary>
    private void WriteAchievementsFile() {
      try {
        AchievementsManager achievements = AchievementsManager.Instance;

        AchievementsState state = new AchievementsState();

        foreach ( Achievement achievement in achievements.AllAchievements ) {
          if ( achievements.IsAchieved(achievement) ) {
            state.Achievements.Add(achievement.ID);
          }
        }

        string json = JsonUtility.ToJson(state, true);
        SaveAdditionalData(FILENAME_ACHIEVEMENTS, json);
      }
      catch ( Exception ex ) {
        Debug.LogException(ex);
      }
    }

    /// <summary>
    /// Only marks achievements as achieved. Ones achieved in memory but absent from the file are
    /// not cleared. A missing or blank file changes nothing.
    /// </summary>
    private void ReadAchievementsFile() {
      try {
        AchievementsManager achievements = AchievementsManager.Instance;

        string text = LoadAdditionalData(FILENAME_ACHIEVEMENTS);
        AchievementsState state = string.IsNullOrWhiteSpace(text) ? null : JsonUtility.FromJson<AchievementsState>(text);
        if ( state != null ) {
          foreach ( Achievement achievement in achievements.AllAchievements ) {
            if ( achievement != null && state.Achievements.Contains(achievement.ID) ) {
              achievements.SetAchieved(achievement);
            }
          }
        }
      }
      catch ( Exception ex ) {
        Debug.LogException(ex);
      }
    }

    /// <summary>
    /// Deletes the three autosave files but keeps the slot-wide .dat files, then resets and starts
    /// a new game.
    /// </summary>
    public void RestartFromPrologue() {
      Log(nameof(RestartFromPrologue));

      DeleteAutoSave();
      ResetGame();
      SceneLoadManager.Instance.LoadNewGame();
    }

    [Serializable]
    private struct LocationVisit {
      public string LocationID;
      public int VisitID;
    }

    [Serializable]
    private class MapReplaysState {
      public List<LocationVisit> Replays = new List<LocationVisit>();
    }

    [Serializable]
    private class MusicState {
      public string Track;
    }

    [Serializable]
    private class PhasesState {
      public List<PhaseState> Phases = new List<PhaseState>();
    }

    [Serializable]
    private class PhaseState {
      public string ID;
      public List<string> WaitFor = new List<string>();
    }

    [Serializable]
    private class StrategiesState {
      /// <summary>
      /// Both lists hold strategy ids. The option pool is stored in its in-memory order.
      /// </summary>
      public List<int> UnlockedIDs = new List<int>();
      public List<int> OptionPoolIDs = new List<int>();
    }

    [Serializable]
    private class SyncEventsState {
      public List<SyncEventState> SyncEvents = new List<SyncEventState>();
    }

    [Serializable]
    private class SyncEventState {
      public string ID;
      public List<string> WaitFor = new List<string>();
    }

    /// <summary>
    /// Skips null entries and uses each BoolVar's implicit bool value.
    /// </summary>
    private bool AnyPreventAutoSave => m_PreventAutoSave.Any(v => v != null && v);

    private void Initialise() {}

    #region Save
    /// <summary>
    /// Tiers are cumulative: a campaign save writes the header, global vars, map and journal; a
    /// scene save adds the active scene; a snapshot adds everything in the second block. The
    /// slot-wide files are written for every tier. m_IsSaving stays true between the first and last
    /// line, which blocks CanAutoSave.
    /// </summary>
    private void Save( string saveID, SaveTypes saveType ) {
      m_IsSaving.value = true;

      Log(string.Format("Saving: {0} | {1}", saveID, saveType));

      SaveSystem.BeginSave(saveID);

      // For example, Snapshot is written as "snapshot", and LoadSaveType parses it back
      // case-insensitively.
      SaveSystem.WriteString(KEY_TYPE, saveType.ToString().ToLower());

      // Metadata.
      SaveSystem.WriteLong(KEY_TIMESTAMP, DateTime.Now.Ticks);
      SaveSystem.WriteString(KEY_LOCATION, MapManager.Instance.State.LastLocation.SaveID);
      SaveSystem.WriteInt(KEY_VISIT, MapManager.Instance.State.LastVisit);
      SaveSystem.WriteInt(KEY_MONEY, m_PlayerMoney.value);

      // A campaign save leaves out the scene name because LoadScene chooses between tavern and map
      // for that tier.
      if ( saveType == SaveTypes.Scene || saveType == SaveTypes.Snapshot ) {
        WriteScene();
      }

      WriteGlobalVars();

      WriteMap();
      WriteJournal();

      if ( saveType == SaveTypes.Snapshot ) {
        WriteMiniScene();
        WriteSceneVars();

        WriteSyncEvents();
        WritePhases();
        WriteDirector();

        WriteIDs();
        WriteYarnState();
        WriteMusicState();
      }

      // Written inside the BeginSave/EndSave bracket, but to their own files in the slot.
      WriteStrategiesFile();
      WriteMapReplaysFile();
      WriteAchievementsFile();

      SaveSystem.EndSave(saveID);

      m_IsSaving.value = false;
    }
    #endregion

    #region Load
    /// <summary>
    /// Tries each save ID in order and stops at the first one that loads fully. If none exists or
    /// every attempt fails, it falls back to a new game. The steps run in a fixed order: reset,
    /// global state, scene load, wait, scene state, resume.
    /// </summary>
    private IEnumerator Load_Coroutine( params string[] saveIDs ) 
    {
      Log(nameof(Load_Coroutine) + ": saveIDs='" + string.Join(",", saveIDs) + "'");

      for ( int i = 0; i < saveIDs.Length; ++i ) 
      {
        string saveID = saveIDs[ i ];
        // Missing files are skipped and the next, older tier is tried.
        if ( !SaveSystem.FileExists(saveID) ) {
          Log(nameof(Load_Coroutine) + ": Save '" + saveID + "' does not exist");
          continue;
        }

        m_IsLoading.value = true;
        m_IsRecentlyLoaded.value = true;
        // Cleared for each attempt, so directions from a failed attempt are not resumed by a later
        // one.
        m_DirectionsToResume.Clear();

        bool success = true;
        Log(nameof(Load_Coroutine) + ": Loading '" + saveID + "'");
        SaveSystem.BeginLoad(saveID);
        {
          SaveTypes type;
          // Failures accumulate with &= while the later steps still run. For example, an
          // unparsable type leaves type as None, and LoadScene then tries to read a scene name.
          success &= LoadSaveType(out type);

          m_IsLoadingSnapshot.value = type == SaveTypes.Snapshot;

          // Resetting first stops values that are absent from the save from carrying over from the
          // running session.
          success &= ResetGame();

          // Scene-state reads stay prohibited for snapshots until LoadSceneState lifts the block,
          // and global reads are blocked only around LoadGlobalState.
          m_ProhibitSceneStateReads = IsLoadingSnapshot;
          m_ProhibitGlobalStateReads = true;
          success &= LoadGlobalState();
          m_ProhibitGlobalStateReads = false;
          m_ProhibitGlobalStateWrites = IsLoadingSnapshot; // @NOTE: Map state can only be loaded once, so when a snapshot is loaded, the map state must not be written again.

          AsyncOperation op;
          // Only starts the async scene load. The wait below completes it.
          success &= LoadScene(type, out op);

          if ( success ) 
          {
            // Waits until the nested coroutine on the host has finished.
            yield return ms_GameObject.Run(WaitForScene_Coroutine(op));

            if ( type == SaveTypes.Snapshot ) 
            {
              // Scene state is applied only after the new scene's objects exist.
              success &= LoadSceneState(m_DirectionsToResume);
            }
          }

          // Cleared whether or not the attempt succeeded.
          m_ProhibitGlobalStateWrites = false;
          m_ProhibitSceneStateReads = false;
        }
        SaveSystem.EndLoad(saveID);

        // A failed attempt falls through to the next ID. For example, a snapshot that fails in
        // LoadSceneState is followed by an attempt on the scene save.
        if ( success ) 
        {
          if ( m_LoadCompletedGameVar != null && m_CompletedGameVar != null ) {
            m_LoadCompletedGameVar.value = m_CompletedGameVar.value;
          }

          if ( IsLoadingSnapshot ) {
            // Raised while IsLoading is still true.
            OnSnapshotLoadComplete();
          }

          m_IsResumingAfterLoad.value = true;
          m_IsLoading.value = false;
          m_IsLoadingSnapshot.value = false;

          // If no DirectorController is found, nothing is resumed.
          DirectorController dirCont = FindObjectOfType<DirectorController>().Ref();
          dirCont?.ResumeDirections(m_DirectionsToResume.ToArray());
          m_IsResumingAfterLoad.value = false;

          // WaitForSeconds uses scaled time, so IsRecentlyLoaded clears two game-time seconds
          // after the resume.
          yield return new UnityEngine.WaitForSeconds(2.0f);
          m_IsRecentlyLoaded.value = false;
          yield break;
        }
      }

      // Reached when no listed save exists or when every existing one failed.
      Log(nameof(Load_Coroutine) + ": Falling back to prologue");

      ResetGame();
      SceneLoadManager.Instance.LoadNewGame();

      m_IsLoading.value = false;
      m_IsLoadingSnapshot.value = false;
      m_IsResumingAfterLoad.value = false;

      yield return new UnityEngine.WaitForSeconds(2.0f);
      m_IsRecentlyLoaded.value = false;
    }

    /// <summary>
    /// Enum.TryParse also fails on null text, which yields None and false.
    /// </summary>
    private bool LoadSaveType( out SaveTypes type ) {
      string text = SaveSystem.ReadString(KEY_TYPE);
      if ( Enum.TryParse(text, true, out type) ) {
        return true;
      }

      type = SaveTypes.None;
      return false;
    }

    /// <summary>
    /// Stops at the first exception and returns false. Anything read before it stays applied.
    /// </summary>
    private bool LoadGlobalState() {
      try {
        ReadGlobalVars();
        ReadMap();
        ReadJournal();
      }
      catch ( Exception ex ) {
        LogError("Error loading global state");
        Debug.LogException(ex);
        return false;
      }
      return true;
    }

    private bool LoadScene( SaveTypes saveType, out AsyncOperation operation ) {
      string scene;
      if ( saveType == SaveTypes.Campaign ) {
        // The tavern location's completion decides the scene for a campaign load.
        MapLocation tavern = MapManager.Instance.Data.GetLocationBySaveID("tavern"); // @NOTE: To prevent the tavern from being accidentally resumed when starting a new game.
        scene = !MapManager.Instance.State.IsCompleted(tavern) ? "tavern" : "map";
      }
      else {
        // Scene and snapshot saves name their scene. A blank name makes this return false with a
        // null operation.
        scene = ReadScene();
      }
      if ( !string.IsNullOrWhiteSpace(scene) ) {
        operation = SceneLoadManager.Instance.LoadScene(scene);
        return true;
      }

      operation = null;
      return false;
    }

    private IEnumerator WaitForScene_Coroutine( AsyncOperation operation ) 
    {
      // Polls once per frame until the load has finished.
      while ( !operation.isDone ) {
        yield return null;
      }

      // Two further frames pass, giving the new scene's objects time to run their start-up code
      // before scene state is applied.
      yield return null;
      yield return null;
    }

    /// <summary>
    /// Runs in this order: mini-scene, scene vars, lift the scene-read block, then sync events,
    /// phases, director, per-object state, dialogue and music. Any exception returns false.
    /// directionsToResume may then be partly filled, but Load_Coroutine clears it before the next
    /// attempt.
    /// </summary>
    private bool LoadSceneState( HashSet<Direction> directionsToResume ) 
    {
      try {
        ReadMiniScene();
        ReadSceneVars();

        m_ProhibitSceneStateReads = false; // @HACK: Required to update text var. Regardless, leave the syncs until after loading the scene variables.

        ReadSyncEvents();
        ReadPhases();
        ReadDirector(directionsToResume);

        ReadIDs();
        ReadYarnState();
        ReadMusicState();
      }
      catch ( Exception ex ) {
        // The block is lifted on failure too, in case the exception came before the earlier line
        // that lifts it.
        m_ProhibitSceneStateReads = false;
        LogError("Error loading scene state");
        Debug.LogException(ex);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Static handler, so it does nothing when the singleton is not yet loaded.
    /// </summary>
    private static void SaveSlots_Committing() {
      SaveManager instance = ms_Instance.Ref();
      if ( instance == null ) { return; }

      instance.m_Committing.Ref()?.Raise();
    }

    private static void Application_Quitting() {
      SaveSlots.Commit();
    }
    #endregion

    [Serializable]
    private struct JournalEntry {
      public string EntryID;
      public int    Quarter;
      public bool   IsNew;
    }

    [Serializable]
    private class JournalState {
      public List<JournalEntry> UnlockedEntries = new List<JournalEntry>();
    }

    /// <summary>
    /// Stores the ID of the current direction of each running sequence. Sequences with no current
    /// direction are skipped.
    /// </summary>
    private void WriteDirector() 
    {
      DirectorController controller = DirectorController.Instance;
      if ( controller == null ) { return; }

      DirectorController.State state = new DirectorController.State();
      foreach ( Sequence seq in DirectorController.Instance.RunningSequences) {
        Direction dir = seq.Ref()?.CurrentDirection;
        if ( dir != null ) {
          state.RunningDirections.Add(dir.ID);
        }
      }
      SaveSystem.Write(KEY_DIRECTOR, state);
    }

    /// <summary>
    /// Strict: a missing controller, a missing key or any unknown direction ID throws. That makes
    /// LoadSceneState fail and sends Load_Coroutine on to the next save.
    /// </summary>
    private void ReadDirector( HashSet<Direction> directionsToResume ) {
      DirectorController controller = FindObjectOfType<DirectorController>();
      if ( controller == null ) { throw new Exception("Unable to locate Director Controller"); }

      var state = SaveSystem.Read<DirectorController.State>(KEY_DIRECTOR);
      if ( state?.RunningDirections == null ) { throw new Exception("Error loading director state"); }

      foreach ( string directionID in state.RunningDirections ) // Collect running directions.
      {
        Direction direction = controller.FindDirectionInRunnableSequencesById(directionID);
        if ( direction != null ) {
          directionsToResume.Add(direction);
        } else {
          LogError(nameof(ReadDirector) + ": Unable to locate Direction '" + directionID + "'");
          throw new Exception("Error loading director state");
        }
      }
    }

    /// <summary>
    /// Each object registered in IdManager serialises its own Actor and Activatable state. An
    /// object with both components serialises both.
    /// </summary>
    private void WriteIDs() {
      string[] allIDs = IdManager.AllIDs;

      foreach ( string id in allIDs ) {
        GameObject obj = IdManager.Lookup(id);
        Actor actor = obj.Ref().GetComponent<Actor>();
        Activatable interactable = obj.Ref().GetComponent<Activatable>();
        if ( actor != null ) {
          actor.Serialise();
        }
        if ( interactable != null ) {
          interactable.Serialise();
        }
      }
    }

    /// <summary>
    /// Applies the per-object state to every Id component that ComponentHelper finds in the loaded
    /// scene.
    /// </summary>
    private void ReadIDs() {
      var ids = ComponentHelper.GetAllComponentsInScene<Id>(true);

      foreach ( Id id in ids ) {
        GameObject obj = id.gameObject;
        Actor actor = obj.Ref().GetComponent<Actor>();
        Activatable interactable = obj.Ref().GetComponent<Activatable>();
        if ( actor != null ) {
          actor.Deserialise();
        }
        if ( interactable != null ) {
          interactable.Deserialise();
        }
      }
    }

    /// <summary>
    /// Stores each unlocked entry by its SaveID together with its quarter and new flag.
    /// </summary>
    private void WriteJournal() {
      JournalState state = new JournalState();
      foreach ( var unlockedInfo in JournalManager.Instance.State.UnlockedInfos ) {
        var entry = new JournalEntry {
          EntryID = unlockedInfo.Entry.SaveID,
          Quarter = unlockedInfo.Quarter,
          IsNew   = unlockedInfo.IsNew,
        };
        state.UnlockedEntries.Add(entry);
      }

      SaveSystem.Write(KEY_JOURNAL, state);
    }

    /// <summary>
    /// Entries whose SaveID no longer matches a journal entry are ignored. A missing key changes
    /// nothing.
    /// </summary>
    private void ReadJournal() {
      JournalState state = SaveSystem.Read<JournalState>(KEY_JOURNAL);
      if ( state?.UnlockedEntries != null ) {
        JournalManager manager = JournalManager.Instance;
        Journal.JournalState manState = manager.State;
        foreach ( var unlockedEntry in state.UnlockedEntries ) {
          Journal.JournalEntry entry = manager.All.FirstOrDefault(e => e.SaveID == unlockedEntry.EntryID); 
          if ( entry != null ) {
            manState.Unlock(entry, unlockedEntry.IsNew);
          }
        }
      }
    }

    /// <summary>
    /// MapManager writes its own state, and ReadMap has it read that state back.
    /// </summary>
    private static void WriteMap() {
      MapManager manager = MapManager.Instance.Ref();
      if ( manager != null ) {
        manager.Save();
      }
    }

    private static void ReadMap() {
      MapManager manager = MapManager.Instance;
      if ( manager != null ) {
        manager.Load();
      }
    }

    /// <summary>
    /// One record per flagged visit. For example, a location with NumVisits 3 and a replay on visit
    /// 1 adds one record with VisitID 1.
    /// </summary>
    private void WriteMapReplaysFile() {
      try {
        MapManager manager = MapManager.Instance.Ref();

        var state = new MapReplaysState();
        foreach ( MapLocation loc in manager.Data.Locations ) {
          for ( int i = 0; i < loc.NumVisits; ++i ) {
            if ( manager.Ref()?.State.GetReplay(loc, i) == true ) {
              state.Replays.Add(new LocationVisit {
                LocationID = loc.SaveID,
                VisitID = i,
              });
            }
          }
        }

        string json = JsonUtility.ToJson(state, true);
        SaveAdditionalData(FILENAME_MAPREPLAYS, json);
      }
      catch ( Exception ex ) {
        Debug.LogException(ex);
      }
    }

    /// <summary>
    /// Only sets replay flags; it never clears one. Unknown location IDs are skipped.
    /// </summary>
    private void ReadMapReplaysFile() {
      try {
        string text = LoadAdditionalData(FILENAME_MAPREPLAYS);
        MapReplaysState state = string.IsNullOrWhiteSpace(text) ? null : JsonUtility.FromJson<MapReplaysState>(text);
        if ( state != null ) {
          MapManager manager = MapManager.Instance.Ref();
          foreach ( LocationVisit visit in state.Replays ) {
            MapLocation loc = manager.Ref()?.Data.GetLocationBySaveID(visit.LocationID);
            int visitID = visit.VisitID;
            if ( loc != null ) {
              manager.State.SetReplay(loc, visitID, true);
            }
          }
        }
      }
      catch ( Exception ex ) {
        Debug.LogException(ex);
      }
    }

    /// <summary>
    /// Stores the current track's asset name, or null when nothing is playing.
    /// </summary>
    private static void WriteMusicState() {
      BaseMusicTrack track = AudioManager.Music.Current;
      MusicState state = new MusicState {
        Track = track.Ref()?.name
      };
      SaveSystem.Write(KEY_MUSIC, state);
    }

    private static void ReadMusicState() {
      if ( SaveSystem.TryRead(KEY_MUSIC, out MusicState state) ) {
        // Resources.Load looks the name up from a Resources folder root. If it finds no track, the
        // current music is left as it is.
        MusicTrack track = Resources.Load<MusicTrack>(state.Track);
        if ( track != null ) {
          AudioManager.Music.Play(track);
        }
      }
    }

    /// <summary>
    /// Phases are keyed by asset name, and null events are skipped.
    /// </summary>
    private void WritePhases() {
      PhasesState phases = new PhasesState();
      foreach ( var ev in PhaseEventManager.Instance.AllPhaseEvents ) {
        if ( ev != null )
        {
          PhaseState phaseState = new PhaseState { ID = ev.name };
          phaseState.WaitFor.AddRange(ev.WaitingFor);
          phases.Phases.Add(phaseState);
        }
      }

      SaveSystem.Write(KEY_PHASE_EVENTS, phases);
    }

    /// <summary>
    /// Every phase is reset first, and then its waiting list is restored if one was saved. Phases
    /// missing from the save stay reset. When names repeat, FirstOrDefault uses the first match. A
    /// missing key throws and fails the snapshot load.
    /// </summary>
    private void ReadPhases() 
    {
      var phases = SaveSystem.Read<PhasesState>(KEY_PHASE_EVENTS);
      if ( phases?.Phases == null ) { throw new Exception("Error loading phase state"); }

      foreach ( var phase in PhaseEventManager.Instance.AllPhaseEvents ) 
      {
        phase.Reset();

        PhaseState phaseState = phases.Phases.FirstOrDefault(p => p.ID == phase.name);
        if ( phaseState != null ) { 
          phase.WaitFor(phaseState.WaitFor);
        }
      }
    }

    private void WriteScene() {
      SaveSystem.WriteString(KEY_SCENE_ACTIVE, SceneManager.GetActiveScene().name);
    }

    private string ReadScene() {
      return SaveSystem.ReadString(KEY_SCENE_ACTIVE);
    }

    /// <summary>
    /// Writes nothing when no mini-scene is active, and ReadMiniScene treats a missing key as no
    /// change.
    /// </summary>
    private void WriteMiniScene() {
      GameObject miniSceneObj = m_ActiveMiniScene.value;
      if ( miniSceneObj != null ) {
        MiniScene miniScene = miniSceneObj.Ref()?.GetComponent<MiniScene>();
        SaveSystem.WriteString(KEY_MINISCENE_ACTIVE, miniScene.Ref()?.ID);
      }
    }

    private void ReadMiniScene() {
      string miniSceneID = SaveSystem.ReadString(KEY_MINISCENE_ACTIVE);
      if ( !string.IsNullOrWhiteSpace(miniSceneID) ) 
      {
        // FindObjectsOfTypeAll also returns inactive objects, so a mini-scene that is currently
        // hidden can still be found.
        MiniScene[] miniscenes = Resources.FindObjectsOfTypeAll<MiniScene>();
        var targetMiniscene = miniscenes.FirstOrDefault( s=> s.ID == miniSceneID);
        if ( targetMiniscene == null ) { throw new System.Runtime.Serialization.SerializationException("Unable to locate Mini-Scene '" + miniSceneID + "'"); }

        // Swaps the active mini-scene: the current one is deactivated and the target is activated
        // and stored.
        var currentMiniScene = m_ActiveMiniScene.value;
        currentMiniScene.Ref()?.SetActive(false);
        m_ActiveMiniScene.value = targetMiniscene.Ref()?.gameObject;
        m_ActiveMiniScene.value.Ref()?.SetActive(true);
      }
    }

    /// <summary>
    /// Unlocked strategy ids plus the current option pool go into one JSON file. Errors are logged
    /// and swallowed.
    /// </summary>
    private void WriteStrategiesFile() {
      try {
        StrategyManager manager = m_StrategyManager;


        StrategiesState state = new StrategiesState();
        string json;
        foreach ( Strategy strat in m_StrategyManager.AllStrategies ) {
          if ( strat == null ) { continue; }
          if ( !manager.IsUnlocked(strat) ) { continue; }
          state.UnlockedIDs.Add(strat.id);
        }

        state.OptionPoolIDs.AddRange(m_StrategyManager.OptionPool.Select(s => s.id));

        json = JsonUtility.ToJson(state, true);
        SaveAdditionalData(FILENAME_STRATEGIES, json);
      }
      catch ( Exception ex ) {
        Debug.LogException(ex);
      }
    }

    /// <summary>
    /// Unlocks every listed strategy that still exists and replaces the option pool with the saved
    /// ids. Missing or blank text changes nothing.
    /// </summary>
    private void ReadStrategiesFile() {
      try {
        string text = LoadAdditionalData(FILENAME_STRATEGIES);
        StrategiesState state = string.IsNullOrWhiteSpace(text) ? null : JsonUtility.FromJson<StrategiesState>(text);
        if ( state != null ) {
          foreach ( Strategy strat in m_StrategyManager.AllStrategies ) {
            if ( strat == null ) { continue; }
            if ( state.UnlockedIDs.Contains(strat.id) ) {
              m_StrategyManager.Unlock(strat.id, false);
            }
          }
          m_StrategyManager.SetOptionPoolIDs(state.OptionPoolIDs);
        }
      }
      catch ( Exception ex ) {
        Debug.LogException(ex);
      }
    }

    private void WriteSyncEvents() 
    {
      SyncEventsState syncEvents = new SyncEventsState();
      foreach ( SyncEvent syncEvent in SyncEventManager.Instance.AllSyncEvents ) 
      {
        if ( syncEvent != null )
        {
          SyncEventState syncEventState = new SyncEventState { ID = syncEvent.name };
          syncEventState.WaitFor.AddRange(syncEvent.WaitingFor);
          syncEvents.SyncEvents.Add(syncEventState);
        }
      }

      SaveSystem.Write(KEY_SYNC_EVENTS, syncEvents);
    }

    /// <summary>
    /// Same pattern as ReadPhases: reset all sync events, restore the saved waits, and throw if the
    /// key is missing.
    /// </summary>
    private void ReadSyncEvents() 
    {
      var syncEvents = SaveSystem.Read<SyncEventsState>(KEY_SYNC_EVENTS);
      if ( syncEvents?.SyncEvents == null ) { throw new Exception("Error loading sync event state"); }

      foreach ( var syncEvent in SyncEventManager.Instance.AllSyncEvents ) 
      {
        syncEvent.Reset();

        SyncEventState syncEventState = syncEvents.SyncEvents.FirstOrDefault(p => p.ID == syncEvent.name);
        if ( syncEventState != null ) { 
          syncEvent.WaitFor(syncEventState.WaitFor, false);
        }
      }
    }

    private void WriteGlobalVars() => WriteVariables(m_GlobalVars);
    private void ReadGlobalVars() => ReadVars(m_GlobalVars);

    private void WriteSceneVars() => WriteVariables(m_SceneVars);
    private void ReadSceneVars() => ReadVars(m_SceneVars);

    /// <summary>
    /// Keeps save and load bookkeeping, the active mini-scene and the prevent-auto-save flags out
    /// of the generic variable pass.
    /// </summary>
    private bool IsIgnoredVar( GenericVar variable ) {
      if ( variable == m_ActiveMiniScene ) { return true; }
      if ( variable == m_IsLoading ) { return true; }
      if ( variable == m_IsSaving ) { return true; }
      if ( variable == m_IsLoadingSnapshot ) { return true; }
      if ( m_PreventAutoSave.Contains(variable) ) { return true; }
      return false;
    }

    /// <summary>
    /// Saves only variables whose IsDirty is true. An error on one variable is logged and the loop
    /// moves on to the next.
    /// </summary>
    private void WriteVariables( VarAssetType variables ) 
    {
      if ( variables == null ) { return; }
      foreach ( GenericVar globalVar in variables ) {
        if ( globalVar == null || !globalVar.IsDirty || IsIgnoredVar(globalVar) ) { continue; }

        try {
          switch ( globalVar ) {
            // GameObjectVar values are never written here. Any that reaches this switch is logged
            // and skipped.
            case GameObjectVar _:
              if ( globalVar != m_ActiveMiniScene ) {
                Debug.LogError("Skipping unknown GameObjectVar '" + globalVar.name + "'");
                continue;
              }
              break;
            default:
              globalVar.Ref()?.Save();
              break;
          }
        }
        catch ( Exception ex ) {
          Debug.LogError("<color=red>[SaveManager] Error while saving variable: " + globalVar.name + "</color>");
          Debug.LogException(ex);
        }
      }
    }

    /// <summary>
    /// Reads every variable that is not ignored, whether or not it is dirty. OnLoadComplete runs
    /// only when the Load callback reports success. Exceptions are rethrown, so a single failing
    /// variable fails the whole global or scene state.
    /// </summary>
    private void ReadVars( VarAssetType variables ) 
    {
      if ( variables == null ) { return; }
      foreach ( GenericVar variable in variables ) {
        if ( variable == null ) { continue; }
        if ( IsIgnoredVar(variable) ) { continue; }

        try {
          switch ( variable ) {
            case GameObjectVar _:
              if ( variable != m_ActiveMiniScene ) {
                Debug.LogError("Skipping unknown GameObjectVar '" + variable.name + "'");
                continue;
              }
              break;
            default:
              variable.Load((value, result) => {
                if ( result ) {
                  variable.OnLoadComplete(value);
                }
              });
              break;
          }
        }
        catch ( Exception ex ) {
          Debug.LogError("<color=red>[SaveManager] Error while loading variable: " + variable.name + "</color>");
          Debug.LogException(ex);
          throw;
        }
      }
    }

    /// <summary>
    /// Deletes the three autosave files in the current slot and commits. The .dat files stay.
    /// </summary>
    public void DeleteAutoSave() {
      Log(nameof(DeleteAutoSave));

      for ( int i = 0; i < ms_SaveIDs.Length; ++i ) {
        string saveID = ms_SaveIDs[ i ];

        SaveSystem.DeleteFile(saveID);
      }
      SaveSlots.Commit();
    }

    /// <summary>
    /// Like DeleteAutoSave, but also removes the achievements file. Strategies, replays and the
    /// completion marker remain.
    /// </summary>
    public void DeleteSaveFromPermadeath() {
      Log(nameof(DeleteSaveFromPermadeath));

      foreach ( string saveID in ms_SaveIDs ) {
        SaveSystem.DeleteFile(saveID);
      }
      SaveSystem.DeleteFile(FILENAME_ACHIEVEMENTS);
      SaveSlots.Commit();
    }

    private const string KEY_YARN_VISIT_COUNTS = "yarn.visit-counts";

    [Serializable]
    private class VisitCount
    {
      public string node;
      public int    count;
    }

    /// <summary>
    /// Flattens the dialogue's node-count dictionary into a list of node/count pairs for storage.
    /// </summary>
    [Serializable]
    private class VisitCounts
    {
      public List<VisitCount> data = new List<VisitCount>();

      public VisitCounts( Dictionary<string, int> visitCounts  )
      {
        foreach (KeyValuePair<string, int> kvp in visitCounts) {
          data.Add(new VisitCount {
            node = kvp.Key,
            count = kvp.Value
          });
        }
      }
    }

    private void WriteYarnState()
    {
      var dia = DialogueController.instance;
      if ( dia != null ) {
        var counts = new VisitCounts(dia.dialogue.visitedNodeCount);
        SaveSystem.Write(KEY_YARN_VISIT_COUNTS, counts);
      }
    }

    /// <summary>
    /// Replaces the visit counts instead of merging them. Dictionary.Add throws on a repeated node
    /// name, and that exception fails LoadSceneState. A missing key only logs a warning.
    /// </summary>
    private void ReadYarnState()
    {
      var dia = DialogueController.instance;
      if ( dia != null ) {
        var counts = SaveSystem.Read<VisitCounts>(KEY_YARN_VISIT_COUNTS);
        if ( counts == null ) {
          Debug.LogWarning("Tried to read yarn state from save file but found none.");
          return;
        }

        dia.dialogue.visitedNodeCount.Clear();
        foreach ( VisitCount visitCount in counts.data ) {
          dia.dialogue.visitedNodeCount.Add(visitCount.node, visitCount.count);
        }
      }
    }

    /// <summary>
    /// Writes a named file in the current slot. All three slot-wide files go through this.
    /// </summary>
    public void SaveAdditionalData( string filename, string text )
    {
      SaveSystem.WriteFile(filename, text);
    }

    public string LoadAdditionalData( string filename )
    {
      // The returned text is whatever ReadFile puts in the out value. The readers above treat null
      // or blank text as no data.
      SaveSystem.ReadFile(filename, out string text);
      return text;
    }
  }
}
