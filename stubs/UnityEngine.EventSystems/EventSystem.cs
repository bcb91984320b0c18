// Stand-in for Unity's UI event system: the current selection, and submit, cancel, move and pointer events sent to the UI through ExecuteEvents.
// Input reaches it through the calls at the end (Submit, Cancel, Move, PointerMove, PointerDown, PointerDrag, PointerUp, PointerClick), made by an input module, the host or a test.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    [DisallowMultipleComponent]
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        public static EventSystem current => systems.Count > 0 ? systems[0] : null;

        GameObject m_CurrentSelected;
        bool m_SelectionGuard;
        Vector2 m_PointerPosition;
        GameObject m_PointerEnter;

        public GameObject currentSelectedGameObject => m_CurrentSelected;
        public bool alreadySelecting => m_SelectionGuard;

        protected override void OnEnable() => systems.Add(this);
        protected override void OnDisable() => systems.Remove(this);

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>Deselects the old object and selects the new one, each told through its handlers.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            if (selected != m_CurrentSelected)
            {
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            m_SelectionGuard = false;
        }

        /// <summary>Whether a raycast target is under the pointer's last position.</summary>
        public bool IsPointerOverGameObject()
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = m_PointerPosition }, results);
            return results.Count > 0;
        }

        /// <summary>Every active raycast target under the event's position on a canvas, topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var order = new Dictionary<Transform, int>();
            foreach (var root in Graphic.live.Select(g => g.transform.root).Distinct().ToList())
                foreach (var t in root.SelfAndDescendants()) order[t] = order.Count;
            foreach (var g in Graphic.live.ToList())
            {
                if (!g.raycastTarget || !g.IsActive() || g.GetComponentInParent<Canvas>() == null || !CanvasGroup.AllowsRaycasts(g.transform)) continue;
                if (!(g.transform is RectTransform rt) || !Contains(rt, eventData.position)) continue;
                raycastResults.Add(new RaycastResult { gameObject = g.gameObject, screenPosition = eventData.position, depth = order[g.transform] });
            }
            raycastResults.Sort((a, b) => b.depth.CompareTo(a.depth));
        }

        /// <summary>Screen-space canvases: world units are pixels, so the rect's world corners are its screen corners.</summary>
        static bool Contains(RectTransform rt, Vector2 screenPoint)
        {
            var local = rt.InverseTransformPoint(screenPoint);
            return rt.rect.Contains(new Vector2(local.x, local.y));
        }

        // The input that drives the UI.

        /// <summary>Submit on the selected object; true when it handled it.</summary>
        public bool Submit() => ExecuteEvents.Execute(m_CurrentSelected, new BaseEventData(this), ExecuteEvents.submitHandler);

        /// <summary>Cancel on the selected object; true when it handled it.</summary>
        public bool Cancel() => ExecuteEvents.Execute(m_CurrentSelected, new BaseEventData(this), ExecuteEvents.cancelHandler);

        /// <summary>Moves from the selected object; its move handler chooses what is selected next.</summary>
        public bool Move(MoveDirection direction) => ExecuteEvents.Execute(m_CurrentSelected, new AxisEventData(this) { moveDir = direction }, ExecuteEvents.moveHandler);

        GameObject Hit(Vector2 position)
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = position }, results);
            return results.Count > 0 ? results[0].gameObject : null;
        }

        /// <summary>The pointer moved to a screen position: exit for what it left, enter for what it is now over.</summary>
        public void PointerMove(Vector2 screenPosition)
        {
            m_PointerPosition = screenPosition;
            var over = Hit(screenPosition);
            if (over == m_PointerEnter) return;
            var data = new PointerEventData(this) { position = screenPosition };
            for (var t = m_PointerEnter != null ? m_PointerEnter.transform : null; t != null; t = t.parent)
                if (over == null || !over.transform.IsChildOf(t)) ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
            for (var t = over != null ? over.transform : null; t != null; t = t.parent)
                if (m_PointerEnter == null || !m_PointerEnter.transform.IsChildOf(t)) ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
            m_PointerEnter = over;
        }

        PointerEventData m_Press;
        GameObject m_PressHandler, m_DragHandler;
        bool m_Dragging;
        const float dragThreshold = 10f;

        /// <summary>The left button went down at a screen position: down, a change of selection, and a possible drag, as an input module sends them.</summary>
        public void PointerDown(Vector2 screenPosition)
        {
            PointerMove(screenPosition);
            var over = m_PointerEnter;
            var hit = new RaycastResult { gameObject = over, screenPosition = screenPosition };
            m_Press = new PointerEventData(this) { position = screenPosition, button = PointerEventData.InputButton.Left, pointerPressRaycast = hit };
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(over) != m_CurrentSelected) SetSelectedGameObject(null, m_Press);
            m_PressHandler = ExecuteEvents.ExecuteHierarchy(over, m_Press, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            m_DragHandler = ExecuteEvents.GetEventHandler<IDragHandler>(over);
            m_Dragging = false;
            ExecuteEvents.Execute(m_DragHandler, m_Press, ExecuteEvents.initializePotentialDrag);
        }

        /// <summary>The pointer moved with the button down: the drag begins once it has gone past the threshold (at once when the handler turned it off), then follows.</summary>
        public void PointerDrag(Vector2 screenPosition)
        {
            PointerMove(screenPosition);
            if (m_Press == null) return;
            m_Press.position = screenPosition;
            if (m_DragHandler == null) return;
            if (!m_Dragging && (!m_Press.useDragThreshold || (screenPosition - m_Press.pointerPressRaycast.screenPosition).magnitude >= dragThreshold))
            {
                ExecuteEvents.Execute(m_DragHandler, m_Press, ExecuteEvents.beginDragHandler);
                m_Dragging = true;
            }
            if (m_Dragging) ExecuteEvents.Execute(m_DragHandler, m_Press, ExecuteEvents.dragHandler);
        }

        /// <summary>The left button came up: up, then a click when it came up over what it went down on and no drag happened, then the end of a drag.</summary>
        public void PointerUp(Vector2 screenPosition)
        {
            if (m_Press == null) return;
            PointerMove(screenPosition);
            m_Press.position = screenPosition;
            ExecuteEvents.Execute(m_PressHandler, m_Press, ExecuteEvents.pointerUpHandler);
            if (!m_Dragging && m_PressHandler != null && m_PressHandler == ExecuteEvents.GetEventHandler<IPointerClickHandler>(m_PointerEnter))
                ExecuteEvents.Execute(m_PressHandler, m_Press, ExecuteEvents.pointerClickHandler);
            if (m_Dragging) ExecuteEvents.Execute(m_DragHandler, m_Press, ExecuteEvents.endDragHandler);
            m_Press = null; m_PressHandler = m_DragHandler = null; m_Dragging = false;
        }

        /// <summary>A left press and release at one screen position.</summary>
        public void PointerClick(Vector2 screenPosition)
        {
            PointerDown(screenPosition);
            PointerUp(screenPosition);
        }
    }
}
