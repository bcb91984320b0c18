using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Manages the set of all currently loaded SyncEvents.
/// </summary>
[CreateAssetMenu(fileName = "SyncEvent Manager", menuName = "SyncEvent Manager")]
public class SyncEventManager : ScriptableObject {
    /// <summary>
    /// Loaded from a Resources folder, so the asset must be at Resources/SyncEvent Manager.
    /// </summary>
    private const string PATH = "SyncEvent Manager";

    private static SyncEventManager ms_Instance;
    /// <summary>
    /// Loads before the first scene so sceneUnloaded is hooked before any scene can unload.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void InitialiseSyncEventManager() => Initialise();

    [SerializeField]
    private List<SyncEvent> m_Events = new List<SyncEvent>();

    protected void OnEnable() {
        SceneManager.sceneUnloaded += SceneManager_SceneUnloaded;
    }

    protected void OnDisable() {
        SceneManager.sceneUnloaded -= SceneManager_SceneUnloaded;
    }

    /// <summary>
    /// Reloads lazily if the cached instance was destroyed or never loaded.
    /// </summary>
    public static SyncEventManager Instance {
        get {
            if (ms_Instance == null) {
                Initialise();
            }

            return ms_Instance;
        }
    }

    public IEnumerable<SyncEvent> AllSyncEvents => m_Events;

    /// <summary>
    /// Resets all of the <see cref="SyncEvent"/>. Useful for when scene's is exited without
    /// all the relavent animation events being fired, e.g., chosing suit via D-PAD (no aniimation).
    /// </summary>
    public void ResetSyncEvents() {
        Debug.Log("[SyncEventManager] Resetting sync events");

        foreach (SyncEvent evt in m_Events) {
            if (evt != null) {
                string waitingOn = $"\nWaiting for: [{string.Join("\n- ", evt.WaitingFor)}]";
                Debug.Log($"[SyncEventManager] Resetting sync event: {evt.name}{waitingOn}");
                // Null entries in the list are only logged, so a missing asset never stops the
                // other resets.
                evt.Reset();
            } else {
                Debug.LogWarning($"- [NULL]");
            }
        }
    }

    private static void Initialise() {
        ms_Instance = Resources.Load<SyncEventManager>(PATH);
    }

    /// <summary>
    /// Every scene unload resets all sync events, dropping waits the scene left open.
    /// </summary>
    private void SceneManager_SceneUnloaded(Scene scene) {
        Debug.Log($"[SyncEventManager] Scene unloaded: {scene.name}");
        ResetSyncEvents();
    }
}
