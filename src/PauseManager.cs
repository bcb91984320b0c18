/*
 * Keeps a list of named pause requests, each with a priority, and turns that list into the game's
 * pause state once per frame. Callers add and remove requests with Pause and Unpause. LateUpdate
 * then compares the list with the last applied state. On any change it sets Time.timeScale, the
 * shared input-blocking flag and the sound-effect fade, and raises IsPausedChanged with the pause
 * flag and the highest-priority ID. Several calls in one frame therefore produce at most one
 * event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fentafen.Audio;
using UnityEngine;

public class PauseManager : MonoBehaviour
{
    public event Action<bool, string> IsPausedChanged = (a, b) => { };
    [SerializeField]
    private BoolVar m_BlockInput;

    /// <summary>
    /// Set by the first instance to wake; later instances leave it alone and do not clear it when
    /// destroyed.
    /// </summary>
    private static PauseManager ms_Instance = null;
    /// <summary>
    /// Kept sorted by ascending priority after each Pause, so the last entry is the one reported as
    /// PauseID.
    /// </summary>
    private readonly List<PauseInfo> m_PauseIDs = new List<PauseInfo>();

    private bool m_IsPaused;
    private string m_PauseID;

    protected void Awake()
    {
        if (ms_Instance == null)
        {
            ms_Instance = this;
        }

        // Ensure input not blocked by default.
        if (m_BlockInput != null && m_BlockInput.value)
        {
            m_BlockInput.value = false;
        }
    }

    protected void OnDestroy()
    {
        if (ms_Instance == this)
        {
            ms_Instance = null;
            Time.timeScale = 1f;

            // Make sure we're not blocking out inputs.
            if (m_BlockInput != null && m_BlockInput.value)
            {
                m_BlockInput.value = false;
            }

            AudioManager.SfxMixer.SetFade(1f, fadeDuration: 0.3f);
        }
    }

    /// <summary>
    /// Example: Pause("a", 5) then Pause("pause", 100) reports (true, "pause"). An Unpause("pause")
    /// in a later frame reports (true, "a"), because the top ID changed even though the game stays
    /// paused.
    /// </summary>
    protected void LateUpdate()
    {
        var newPaused = m_PauseIDs.Count > 0;
        // We want to unpause while loading since we don't want to pause unpack coroutines or anything.
        if (Save.SaveManager.Instance.IsLoading)
        {
            newPaused = false;
        }

        // During loading this still names the top request, so PauseID can be set while IsPaused is
        // false.
        var newPauseID = (m_PauseIDs.Count > 0) ? m_PauseIDs[m_PauseIDs.Count - 1].ID : null;
        if (m_IsPaused != newPaused || m_PauseID != newPauseID)
        {
            Debug.Log(string.Format("<color=white>[PauseManager] Pause changed: {0} | {1}</color>", newPaused, newPauseID));
            m_IsPaused = newPaused;
            m_PauseID = newPauseID;

            // Pause and unpause time!
            Time.timeScale = m_IsPaused ? 0f : 1f;

            // Make sure we're not blocking out inputs.
            if (m_BlockInput != null && m_BlockInput.value != m_IsPaused)
            {
                m_BlockInput.value = m_IsPaused;
            }

            AudioManager.SfxMixer.SetFade(m_IsPaused ? 0f : 1f, fadeDuration: 0.3f);

            IsPausedChanged.Invoke(m_IsPaused, m_PauseID);
        }
    }

    public static PauseManager Instance => ms_Instance;
    public bool IsPaused => m_IsPaused;
    /// <summary>
    /// Reads the request list directly, so unlike IsPaused it changes at once and ignores loading.
    /// </summary>
    public bool IsPausing => m_PauseIDs.Count > 0;
    public string PauseID => m_PauseID;
    public IEnumerable<string> AllPauseIDs => m_PauseIDs.Select(i => i.ID);
    public bool HasPauseID(string pauseID)
    {
        return !string.IsNullOrWhiteSpace(pauseID) && m_PauseIDs.Any(i => i.ID == pauseID);
    }

    public int GetPriority(string pauseID)
    {
        // An unknown ID yields the struct's default value, so the result is 0.
        return m_PauseIDs.FirstOrDefault(i => i.ID == pauseID).Priority;
    }

    public void Pause(string pauseID, int priority)
    {
        if (!string.IsNullOrWhiteSpace(pauseID))
        {
            // Removing first means pausing again with an existing ID replaces its priority instead
            // of adding a duplicate.
            m_PauseIDs.RemoveAll(i => i.ID == pauseID);
            m_PauseIDs.Add(new PauseInfo(pauseID, priority));
            m_PauseIDs.Sort((i1, i2) => i1.Priority.CompareTo(i2.Priority));
        }
    }

    public void Unpause(string pauseID)
    {
        if (!string.IsNullOrWhiteSpace(pauseID))
        {
            m_PauseIDs.RemoveAll(i => i.ID == pauseID);
        }
    }

    private struct PauseInfo
    {
        public readonly string ID;
        public readonly int Priority;

        public PauseInfo(string id, int priority) { ID = id; Priority = priority; }
    }
}
