/*
 * Shows or hides the attached CanvasGroup by setting its alpha to 1 or 0 to follow the shared
 * hidden flag in UIHiderManager, syncing once on enable and again on every Changed event while
 * enabled.
 */
using UnityEngine;

namespace DebugGUI
{
    public class UIHider : MonoBehaviour
    {
        #region State

        private CanvasGroup m_CanvasGroup;

        #endregion

        #region Unity Lifecycle

        protected void OnEnable()
        {
            m_CanvasGroup = this.GetComponent<CanvasGroup>();
            UIHiderManager.Changed += UIHiderManager_Changed;
            Sync();
        }

        protected void OnDisable()
        {
            UIHiderManager.Changed -= UIHiderManager_Changed;
        }

        #endregion

        #region Visibility

        /// <summary>
        /// Does nothing when the object has no CanvasGroup.
        /// </summary>
        private void Sync()
        {
            if (m_CanvasGroup != null)
            {
                m_CanvasGroup.alpha = UIHiderManager.IsVisible ? 1f : 0f;
            }
        }

        private void UIHiderManager_Changed()
        {
            Sync();
        }

        #endregion
    }
}
