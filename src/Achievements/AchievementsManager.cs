/*
 * Tracks which achievements are achieved, keyed by ID, and passes each change on to the Steam and
 * GOG Galaxy managers. The asset is loaded lazily from Resources through Instance. A startup hook
 * touches it after the first scene loads. Unity then calls OnEnable, which subscribes to each
 * listed achievement's Triggered event, so an achievement that raises it goes through SetAchieved.
 * Results live only in an in-memory dictionary that starts empty, so every achievement reads as
 * unachieved until it is set. SetAchieved and SetUnachieved act only when the state actually
 * changes, so the platform managers hear of each transition once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Achievements
{
    // ##################################################
    // ##################################################
    /// <summary>
    /// Manages the achievements for the game.
    /// </summary>
    [CreateAssetMenu(fileName = "Achievements Manager", menuName = "Achievements/Achievements Manager")]
    public class AchievementsManager : ScriptableObject
    {
        /// --------------------------------------------------
        /// <summary>
        /// The list of all achievements.
        /// </summary>
        [SerializeField] private List<Achievement> m_Achievements = new();
        /// <summary>
        /// Achieved flags keyed by Achievement.ID. A missing key reads as false, and two
        /// achievements that share an ID share one entry.
        /// </summary>
        private readonly Dictionary<int, bool> m_Results = new();


        // ##################################################
        // ##################################################
        private static AchievementsManager ms_Instance;
        private const string PATH = "Achievements Manager";
        /// <summary>
        /// Guards OnEnable and OnDisable so handlers are added and removed once per activation,
        /// even if Unity repeats either callback.
        /// </summary>
        private bool m_IsActivated;


        // ##################################################
        // ##################################################
        /// --------------------------------------------------
        /// <summary>
        /// Called on load.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void InitializeInputManager()
        {
            // Reading Instance loads the asset, which makes Unity call OnEnable and wire up the
            // achievements after the first scene load; Initialise runs only when the load finds an
            // asset.
            Instance.Ref()?.Initialise();
        }


        public void OnEnable()
        {
            if (!m_IsActivated)
            {
                foreach (var achievement in m_Achievements)
                {
                    // Empty slots in the serialized list are skipped here and in OnDisable.
                    if (achievement != null)
                    {
                        // Removing before adding keeps the handler attached exactly once, even if
                        // it was already subscribed.
                        achievement.Triggered -= Achievement_Triggered;
                        achievement.Triggered += Achievement_Triggered;
                        achievement.OnActivated();
                    }
                }

                m_IsActivated = true;
            }
        }

        public void OnDisable()
        {
            if (m_IsActivated)
            {
                // The flag is cleared before unsubscribing, so a later OnEnable subscribes
                // everything again.
                m_IsActivated = false;

                foreach (var achievement in m_Achievements)
                {
                    if (achievement != null)
                    {
                        achievement.Triggered -= Achievement_Triggered;
                        achievement.OnDeactivated();
                    }
                }
            }
        }


        // ##################################################
        // ##################################################
        /// <summary>
        /// The singleton instance.
        /// </summary>
        public static AchievementsManager Instance
        {
            get
            {
                // Loaded on first access. If no asset with the PATH name is in a Resources folder,
                // this stays null and every access retries the load.
                if (ms_Instance == null)
                {
                    ms_Instance = Resources.Load<AchievementsManager>(PATH);
                }

                return ms_Instance;
            }
        }


        // ##################################################
        // ##################################################
        public IEnumerable<Achievement> AllAchievements => m_Achievements;


        /// --------------------------------------------------
        /// <summary>
        /// Checks if the achievement has been achieved.
        /// </summary>
        public bool IsAchieved(Achievement achievement)
        {
            if (achievement != null)
            {
                // TryGetValue leaves the out value false for an unknown ID, so achievements that
                // were never set report unachieved.
                m_Results.TryGetValue(achievement.ID, out var isAchieved);
                return isAchieved;
            }

            return false;
        }

        /// --------------------------------------------------
        /// <summary>
        /// Sets the current state of the achievement.
        /// </summary>
        public void SetAchieved(Achievement achievement, bool isAchieved)
        {
            if (isAchieved)
            {
                SetAchieved(achievement);
            }
            else
            {
                SetUnachieved(achievement);
            }
        }

        /// --------------------------------------------------
        /// <summary>
        /// Sets the achievement as achieved.
        /// </summary>
        public void SetAchieved(Achievement achievement)
        {
            // Skipping achievements that are already achieved makes repeated triggers harmless:
            // the log and the platform calls happen only on the first transition.
            if (achievement != null && !IsAchieved(achievement))
            {
                Debug.Log($"Achievement triggered: {achievement.name}", this);
                m_Results[achievement.ID] = true;
                // Each platform manager is called only when present; the local result is already
                // recorded either way.
                SteamManager.Instance.Ref()?.TriggerAchievement(achievement);
                GogGalaxyManager.Instance.Ref()?.TriggerAchievement(achievement);
            }
        }

        /// --------------------------------------------------
        /// <summary>
        /// Sets the achievement as unachieved.
        /// </summary>
        public void SetUnachieved(Achievement achievement)
        {
            // Mirror of SetAchieved: only an achieved entry is reset, so unknown or already
            // unachieved achievements cause no platform calls.
            if (achievement != null && IsAchieved(achievement))
            {
                Debug.Log($"Achievement reset: {achievement.name}", this);
                m_Results[achievement.ID] = false;
                SteamManager.Instance.Ref()?.ResetAchievement(achievement);
                GogGalaxyManager.Instance.Ref()?.ResetAchievement(achievement);
            }
        }

        /// --------------------------------------------------
        /// <summary>
        /// Sets all achievements as unachieved.
        /// </summary>
        public void SetAllUnachieved()
        {
            // Unlike SetUnachieved, this resets both platforms unconditionally, even when no local
            // result was ever set.
            m_Results.Clear();
            SteamManager.Instance.Ref()?.ResetAllAchievements();
            GogGalaxyManager.Instance.Ref()?.ResetAllAchievements();
        }


        // ##################################################
        // ##################################################
        private void Initialise()
        {
        }


        // ##################################################
        // ##################################################
        private void Achievement_Triggered(Achievement achievement)
        {
            // Every subscribed achievement's Triggered event ends here, so they all share
            // SetAchieved's change check.
            SetAchieved(achievement);
        }
    }
}
