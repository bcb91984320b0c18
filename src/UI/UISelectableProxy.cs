/*
 * Forwards a pointer press on this object so that another GameObject becomes selected, provided
 * that target is set and interactable; the pressed object itself is not selected here.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    [DisallowMultipleComponent]
    public class UISelectableProxy : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField]
        private GameObject m_Proxy;

        public void OnPointerDown(PointerEventData eventData)
        {
            if (m_Proxy != null && InteractableHelper.IsInteractable(m_Proxy))
            {
                SelectionHelper.SetSelected(m_Proxy);
            }
        }

        [Conditional("LOGGING")]
        private void Log(string text)
        {
            UnityEngine.Debug.Log($"[UISelectableProxy:{name}] {text}");
        }
    }
}
