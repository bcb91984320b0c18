/*
 * Singleton asset loaded from Resources under the name "PhaseEvent Manager" before the first scene
 * loads, or on first access to Instance if it is not loaded yet. While enabled it listens for
 * scene unloads and resets every listed phase event, clearing their listeners and wait lists so a
 * new scene starts without stale phases.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[CreateAssetMenu(fileName = "PhaseEvent Manager", menuName = "PhaseEvent Manager", order = 0)]
public class PhaseEventManager : ScriptableObject
{
    private static PhaseEventManager ms_Instance = null;

    [SerializeField]
    private List<PhaseEvent> m_Events = new List<PhaseEvent>();

    protected void OnEnable()
    {
        SceneManager.sceneUnloaded += SceneManager_SceneUnloaded;
    }

    protected void OnDisable()
    {
        SceneManager.sceneUnloaded -= SceneManager_SceneUnloaded;
    }

    private void SceneManager_SceneUnloaded(Scene scene)
    {
        Debug.Log($"[PhaseEventManager] Scene unloaded: {scene.name}");
        ResetPhaseEvents();
    }

    /// <summary>
    /// Returns null when no asset exists at the Resources path, since Initialise just stores the
    /// load result.
    /// </summary>
    public static PhaseEventManager Instance
    {
        get
        {
            if (ms_Instance == null)
            {
                Initialise();
            }

            return ms_Instance;
        }
    }

    public IEnumerable<PhaseEvent> AllPhaseEvents => m_Events;

    public void ResetPhaseEvents()
    {
        Debug.Log("[PhaseEventManager] Resetting phase events");

        foreach (var phaseEvent in m_Events)
        {
            // Null entries in the list are skipped with a warning.
            if (phaseEvent != null)
            {
                // The pending elements are logged before Reset clears them.
                string waiting = $"\nWaiting for: [{string.Join("\n- ", phaseEvent.WaitingFor)}]";
                Debug.Log($"[PhaseEventManager] Resetting phase event: {phaseEvent.name}{waiting}");
                phaseEvent.Reset();
            }
            else
                Debug.LogWarning("- [NULL]");
        }
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void InitialisePhaseEventManager()
    {
        Initialise();
    }

    private static void Initialise()
    {
        ms_Instance = Resources.Load<PhaseEventManager>(PATH);
    }

    private const string PATH = "PhaseEvent Manager";
}
