/*
 * Shows a sequence of screens one at a time, then loads the next scene by name. Awake hides every
 * screen. Start waits out the start delay, then for each screen activates it, fades its
 * CanvasGroup to full, holds, fades it back to zero and deactivates it. Each fade is a nested
 * coroutine that Start waits on, so the steps run strictly in order.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Fentafen.SplashScreen
{
    public class SplashScreen : MonoBehaviour
    {
        [Serializable]
        private class Screen
        {
            public GameObject m_Screen;
            public CanvasGroup m_CanvasGroup;

            [Min(0F)]
            public float m_FadeInDuration = 0.5F;

            [Min(0F)]
            public float m_Duration = 2F;

            [Min(0F)]
            public float m_FadeOutDuration = 0.5F;
        }

        [SerializeField]
        private float m_StartDelay = 1f;

        [SerializeField]
        private string m_NextSceneID = "title";

        [SerializeField]
        private Screen[] m_Screens;

        //--------------------------------------------------
        protected void Awake()
        {
            // Disable all screens on startup
            for (int i = 0; i < m_Screens.Length; i++)
            {
                var screen = m_Screens[i];

                if (screen.m_Screen != null)
                {
                    screen.m_Screen.SetActive(false);
                }
            }
        }

        protected IEnumerator Start()
        {
            // For example, a delay of 1 and two screens with the default 0.5, 2 and 0.5 timings
            // put the scene load at 7 seconds, all in unscaled time.
            yield return new WaitForSecondsRealtime(m_StartDelay);

            // Go through each screen and fade out
            for (int i = 0; i < m_Screens.Length; i++)
            {
                var screen = m_Screens[i];

                if (screen.m_Screen != null)
                {
                    screen.m_Screen.SetActive(true);
                }

                // Fade in
                yield return FadeCanvasGroup_Coroutine(screen.m_CanvasGroup, 1F, screen.m_FadeInDuration);

                yield return new WaitForSecondsRealtime(screen.m_Duration);

                // Fade out
                yield return FadeCanvasGroup_Coroutine(screen.m_CanvasGroup, 0F, screen.m_FadeOutDuration);

                if (screen.m_Screen != null)
                {
                    screen.m_Screen.SetActive(false);
                }
            }

            // Next State
            SceneManager.LoadScene(m_NextSceneID);
        }

        private IEnumerator FadeCanvasGroup_Coroutine(CanvasGroup cg, float target, float duration)
        {
            if (cg != null)
            {
                // A null CanvasGroup returns at once without waiting; a zero duration sets the
                // alpha immediately.
                if (duration > 0F)
                {
                    cg.DOFade(target, duration).SetUpdate(isIndependentUpdate: true);
                    yield return new WaitForSecondsRealtime(duration);
                    yield break;
                }

                // Instant, no fade
                else
                {
                    cg.alpha = target;
                }
            }
        }
    }
}
