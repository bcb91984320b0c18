/*
 * Scene component that marks one achievement as achieved when it starts. It calls the manager
 * directly instead of going through the achievement's Triggered event.
 */
using UnityEngine;

namespace Achievements
{
    // ##################################################
    // ##################################################
    /// <summary>
    /// Triggers an achievement in the scene.
    /// </summary>
    public class TriggerAchievement : MonoBehaviour
    {
        /// --------------------------------------------------
        /// <summary>
        /// The achievement to trigger.
        /// </summary>
        [SerializeField] private Achievement m_Achievement = default;


        // ##################################################
        // ##################################################
        protected void Start()
        {
            if (m_Achievement != null)
            {
                // Repeated starts, such as reloading the scene, do nothing once the achievement is
                // achieved.
                AchievementsManager.Instance.SetAchieved(m_Achievement);
            }
        }
    }
}
