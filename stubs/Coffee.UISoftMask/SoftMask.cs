// Stand-in for the Coffee UI soft mask package: a mask component whose alpha src/ fades (no drawing).
using UnityEngine;

namespace Coffee.UISoftMask
{
    public class SoftMask : MonoBehaviour
    {
        float m_Alpha = 1f;
        /// <summary>The mask's opacity, 0 to 1.</summary>
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
    }
}
