/*
 * Reveals the Image on this object by tweening a progress value from 0 to 1. That value sets the
 * image's fill amount and spins it one full turn at the same time. Progress is set to 0 before the
 * start delay so the image begins empty. GetAnimation and SetAnimation are the getter and setter
 * DOTween drives.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Fentafen.SplashScreen
{
    public class FentafenLogoAnimation : MonoBehaviour
    {
        [SerializeField]
        private float m_StartDelay = 1F;

        [SerializeField]
        private float m_Duration = 2F;

        //--------------------------------------------------
        private Image m_Image;
        private float m_T;

        protected IEnumerator Start()
        {
            m_Image = GetComponent<Image>();

            SetAnimation(0F);

            if (m_StartDelay > 0F)
            {
                yield return new WaitForSecondsRealtime(m_StartDelay);
            }

            DOTween.To(GetAnimation, SetAnimation, 1F, m_Duration).SetUpdate(isIndependentUpdate: true);
        }

        private float GetAnimation()
        {
            return m_T;
        }

        private void SetAnimation(float t)
        {
            m_T = t;

            if (m_Image != null)
            {
                m_Image.fillAmount = t;
                // Halfway, t is 0.5, giving half the fill and −180 degrees about z.
                m_Image.transform.localRotation = Quaternion.Euler(0F, 0F, -t * 360F);
            }
        }
    }
}
