/*
 * Asks UIScreenManager to show the configured screen one frame after startup, skipping blank IDs.
 * By then, panels active at scene load have run Start and registered.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

namespace UI
{
    public class UIScreenLauncher : MonoBehaviour
    {
        [SerializeField] private string m_ScreenID;

        protected IEnumerator Start()
        {
            yield return null;
            if (!string.IsNullOrWhiteSpace(m_ScreenID))
            {
                UIScreenManager.Instance.ShowScreen(m_ScreenID, true);
            }
        }
    }
}
