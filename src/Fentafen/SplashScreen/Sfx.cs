/*
 * Plays the assigned sound effect once, after an optional real-time delay, when the object starts;
 * nothing plays if no effect is assigned.
 */
using System.Collections;
using UnityEngine;
using MyBox;
using Fentafen.Audio;

namespace Fentafen.SplashScreen
{
    public class Sfx : MonoBehaviour
    {
        [SerializeField]
        private SoundEffect m_Sfx;

        [SerializeField]
        private float m_StartDelay = 0F;

        //--------------------------------------------------
        protected IEnumerator Start()
        {
            if (m_StartDelay > 0F)
            {
                yield return new WaitForSecondsRealtime(m_StartDelay);
            }

            m_Sfx.Ref()?.Play();
        }
    }
}
