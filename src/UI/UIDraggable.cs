/*
 * Tracks whether a drag started with the left pointer button is in progress on this UI element, so
 * other code can poll IsDragging.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    public class UIDraggable : MonoBehaviour, IBeginDragHandler, IEndDragHandler
    {
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                m_IsDragging = true;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Cleared on any button's end-drag, not only the left button's.
            m_IsDragging = false;
        }

        public bool IsDragging => m_IsDragging;

        private bool m_IsDragging;
    }
}
