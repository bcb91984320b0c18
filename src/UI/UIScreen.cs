/*
 * A panel variant whose only addition is the serialized exclusive flag, exposed read-only through
 * IsExclusive.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class UIScreen : UIBasePanel
    {
        [Tooltip("An exclusive screen hides all other visible screens when shown.")]
        [SerializeField] private bool m_IsExclusive;
        public bool IsExclusive => m_IsExclusive;
    }
}
