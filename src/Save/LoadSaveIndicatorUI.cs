/*
 * Drives two on-screen indicators from game events. A loading indicator stays visible while either
 * the scene-loading or the loading flag is set, and a saving indicator flashes each time the
 * commit event fires. While enabled, the component listens to all four events, and every raised
 * event rechecks the loading state. Fades run as DOTween sequences that switch the indicator's
 * GameObject on first and, after a fade-out, off again.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Save
{
    public class LoadSaveIndicatorUI : MonoBehaviour, IGameEventListener
    {
        #region Structs
        /// <summary>
        /// Timings for one indicator, in seconds: fade-in length, delay before a fade-out starts,
        /// and fade-out length. A zero or negative length makes that change instant.
        /// </summary>
        [Serializable]
        private struct Indicator
        {
            public CanvasGroup m_CanvasGroup;
            public float m_FadeInDuration;
            public float m_FadeOutWait;
            public float m_FadeOutDuration;
        }
        #endregion // Structs

        #region Fields
        [SerializeField] private BoolVar m_IsLoadingScene = null;
        [SerializeField] private BoolVar m_IsLoading = null;
        [SerializeField] private BoolVar m_IsSaving = null;
        [SerializeField] private GameEvent m_IsCommitting;
        [SerializeField] private Indicator m_LoadingIndicator;
        [SerializeField] private Indicator m_SavingIndicator;

        /// <summary>
        /// Last loading state acted on; comparing against it keeps repeated events from restarting
        /// the same fade.
        /// </summary>
        private bool m_IsShowingLoading;
        #endregion // Fields

        #region Methods
        protected void OnEnable()
        {
            m_IsLoadingScene.RegisterListener(this);
            m_IsLoading.RegisterListener(this);
            m_IsSaving.RegisterListener(this);
            m_IsCommitting.RegisterListener(this);

            // Both indicators start fully transparent; a missing canvas group is skipped.
            if (m_LoadingIndicator.m_CanvasGroup != null)
                m_LoadingIndicator.m_CanvasGroup.alpha = 0f;

            if (m_SavingIndicator.m_CanvasGroup != null)
                m_SavingIndicator.m_CanvasGroup.alpha = 0f;
        }

        protected void OnDisable()
        {
            m_IsLoadingScene.UnregisterListener(this, false);
            m_IsLoading.UnregisterListener(this, false);
            m_IsSaving.UnregisterListener(this, false);
            m_IsCommitting.UnregisterListener(this, false);
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            bool isLoading = m_IsLoadingScene.value || m_IsLoading.value;
            if (isLoading != m_IsShowingLoading)
            {
                m_IsShowingLoading = isLoading;

                DoFade(m_LoadingIndicator, isLoading);
            }

            // Both fades start together. Fading in takes m_FadeInDuration, while fading out only
            // begins after m_FadeOutWait. With 0.2, 1 and 0.5, the indicator reaches full alpha at
            // 0.2 s, starts fading at 1 s and is deactivated at 1.5 s.
            if (raisedEvent == m_IsCommitting)
            {
                DoFade(m_SavingIndicator, true);
                DoFade(m_SavingIndicator, false);
            }
        }

        private static void DoFade(Indicator indicator, bool isEnabled)
        {
            if (isEnabled)
                DoFade(indicator.m_CanvasGroup, 1f, 0f, indicator.m_FadeInDuration);
            else
                DoFade(indicator.m_CanvasGroup, 0f, indicator.m_FadeOutWait, indicator.m_FadeOutDuration);
        }

        private static void DoFade(CanvasGroup cg, float value, float time, float duration)
        {
            if (cg != null)
            {
                if (duration > 0f)
                {
                    // NOTE: Use unscaled time
                    Sequence seq = DOTween.Sequence();
                    // Unscaled updates let the fade play even while Time.timeScale is zero.
                    seq.SetUpdate(true);
                    
                    // First, make GameObject active
                    seq.InsertCallback(0f, () => cg.gameObject.SetActive(true));

                    // Then, fade it in or out
                    seq.Insert(time, cg.DOFade(value, duration).SetUpdate(true));

                    // If we're fading it out, make it inactive again after the time has passed
                    if (value <= 0f)
                        seq.InsertCallback(time + duration, () => cg.gameObject.SetActive(false));
                }
                else
                {
                    // With no duration the alpha is set at once and the GameObject's active state
                    // is left as it is.
                    cg.alpha = value;
                }
            }
        }
        #endregion // Methods
    }
}
