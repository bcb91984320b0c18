/*
 * Fades the CanvasGroup on this object in, holds it, then fades it out, and does nothing without a
 * CanvasGroup. Alpha is zeroed before the optional start delay. Each tween is followed by a
 * real-time wait of the same length, so the next step begins after it ends. Tweens and waits
 * ignore time scale.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

namespace Fentafen.SplashScreen
{
    public class FadeAnimation : MonoBehaviour
    {
        [SerializeField]
        private float m_StartDelay = 1F;

        [SerializeField]
        private float m_FadeInDuration = 1F;

        [SerializeField]
        private float m_Duration = 2F;

        [SerializeField]
        private float m_FadeOutDuration = 1F;

        protected IEnumerator Start()
        {
            var cg = GetComponent<CanvasGroup>();

            if (cg != null)
            {
                cg.alpha = 0F;

                if (m_StartDelay > 0F)
                {
                    yield return new WaitForSecondsRealtime(m_StartDelay);
                }

                // The tween is started even for a zero duration; only the wait is skipped.
                cg.DOFade(1F, m_FadeInDuration).SetUpdate(isIndependentUpdate: true);

                if (m_FadeInDuration > 0F)
                {
                    yield return new WaitForSecondsRealtime(m_FadeInDuration);
                }

                if (m_Duration > 0F)
                {
                    yield return new WaitForSecondsRealtime(m_Duration);
                }

                cg.DOFade(0F, m_FadeOutDuration).SetUpdate(isIndependentUpdate: true);

                if (m_FadeOutDuration > 0F)
                {
                    yield return new WaitForSecondsRealtime(m_FadeOutDuration);
                }
            }
        }
    }
}
