/*
 * Tweens this object's RectTransform anchored position to m_Target after an optional real-time
 * delay, unaffected by time scale. The trailing wait keeps the Start coroutine alive until the
 * move ends. Without a RectTransform, nothing happens.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

namespace Fentafen.SplashScreen
{
    public class MoveAnimation : MonoBehaviour
    {
        [SerializeField]
        private float m_StartDelay = 1F;

        [SerializeField]
        private float m_Duration = 2F;

        [SerializeField]
        private Vector2 m_Target = Vector2.zero;

        //--------------------------------------------------
        protected IEnumerator Start()
        {
            var rt = GetComponent<RectTransform>();

            if (rt != null)
            {
                if (m_StartDelay > 0F)
                {
                    yield return new WaitForSecondsRealtime(m_StartDelay);
                }

                rt.DOAnchorPos(m_Target, m_Duration).SetUpdate(isIndependentUpdate: true);

                if (m_Duration > 0F)
                {
                    yield return new WaitForSecondsRealtime(m_Duration);
                }
            }
        }
    }
}
