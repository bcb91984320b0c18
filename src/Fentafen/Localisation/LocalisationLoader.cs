/*
 * Scene component that loads its text assets into the localisation manager in Awake and unloads
 * the same assets in OnDestroy. The manager reference-counts each asset, so several loaders can
 * share a file and its entries stay until the last of them is destroyed.
 */
using UnityEngine;

namespace Fentafen.Localisation
{
    // ##################################################
    /// <summary>
    /// Utility script to load localisation text files.
    /// </summary>
    public class LocalisationLoader : MonoBehaviour
    {
        /// <summary>
        /// The localisation file to load.
        /// </summary>
        [SerializeField] private TextAsset[] m_Files = default;


        // ##################################################
        /// <inheritdoc/>
        protected void Awake()
        {
            // A null or empty list skips the call, so no LanguageChanged event is raised for it.
            if (m_Files != null && m_Files.Length > 0)
            {
                var localisationManager = LocalisationManager.Instance;
                if (localisationManager != null)
                {
                    localisationManager.LoadFiles(m_Files);
                }
            }
        }

        /// <inheritdoc/>
        protected void OnDestroy()
        {
            if (m_Files != null && m_Files.Length > 0)
            {
                var localisationManager = LocalisationManager.Instance;
                if (localisationManager != null)
                {
                    localisationManager.UnloadFiles(m_Files);
                }
            }
        }
    }
}
