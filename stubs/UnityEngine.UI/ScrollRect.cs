// Stand-in for Unity UI: ScrollRect moves its content inside the viewport by normalised position, by dragging and by velocity (with inertia); the masks keep their settings (nothing is clipped, as nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] bool m_Inertia = true;
        [SerializeField] float m_DecelerationRate = 0.135f;
        Vector2 m_Velocity;
        bool m_Dragging;
        Vector2 m_PointerStart, m_ContentStart, m_PrevPosition;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }

        RectTransform ViewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        /// <summary>The content's rect in the viewport's space.</summary>
        Bounds ContentBounds()
        {
            if (m_Content == null) return new Bounds();
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            var b = new Bounds(ViewRect.InverseTransformPoint(corners[0]), Vector3.zero);
            for (int i = 1; i < 4; i++) b.Encapsulate(ViewRect.InverseTransformPoint(corners[i]));
            return b;
        }

        /// <summary>0 with the content's start (left, bottom) at the viewport's, 1 with its end at the viewport's.</summary>
        float GetNormalized(int axis)
        {
            var view = ViewRect.rect;
            var content = ContentBounds();
            float hidden = content.size[axis] - view.size[axis];
            if (hidden <= 0 || Mathf.Approximately(hidden, 0)) return view.min[axis] > content.min[axis] ? 1 : 0;
            return (view.min[axis] - content.min[axis]) / hidden;
        }

        void SetNormalized(float value, int axis)
        {
            if (m_Content == null) return;
            var view = ViewRect.rect;
            var content = ContentBounds();
            float hidden = content.size[axis] - view.size[axis];
            float min = view.min[axis] - value * hidden;
            var pos = m_Content.anchoredPosition;
            float next = pos[axis] + min - content.min[axis];
            if (Mathf.Abs(pos[axis] - next) <= 0.01f) return;
            pos[axis] = next;
            m_Content.anchoredPosition = pos;
            m_Velocity[axis] = 0;
        }

        public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(value, 1); }
        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
        }

        // Dragging: the content follows the pointer (on the axes that scroll) from where it was when the drag began.
        // Screen-space canvases: the pointer's screen position is its world position.

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => m_Velocity = Vector2.zero;

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            m_PointerStart = ViewRect.InverseTransformPoint(eventData.position);
            m_ContentStart = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            var delta = (Vector2)ViewRect.InverseTransformPoint(eventData.position) - m_PointerStart;
            var pos = m_Content.anchoredPosition;
            if (m_Horizontal) pos.x = m_ContentStart.x + delta.x;
            if (m_Vertical) pos.y = m_ContentStart.y + delta.y;
            m_Content.anchoredPosition = pos;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false;
        }

        /// <summary>While dragged the velocity follows the content's movement; after, the content keeps moving at its velocity, slowing by the deceleration rate each second.</summary>
        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            float dt = Time.unscaledDeltaTime;
            if (m_Dragging)
            {
                if (m_Inertia && dt > 0) m_Velocity = Vector2.Lerp(m_Velocity, (m_Content.anchoredPosition - m_PrevPosition) / dt, dt * 10);
                m_PrevPosition = m_Content.anchoredPosition;
                return;
            }
            if (m_Velocity == Vector2.zero) { m_PrevPosition = m_Content.anchoredPosition; return; }
            var pos = m_Content.anchoredPosition;
            for (int axis = 0; axis < 2; axis++)
            {
                if (axis == 0 ? !m_Horizontal : !m_Vertical) { m_Velocity[axis] = 0; continue; }
                pos[axis] += m_Velocity[axis] * dt;
                m_Velocity[axis] = m_Inertia ? m_Velocity[axis] * Mathf.Pow(m_DecelerationRate, dt) : 0;
                if (Mathf.Abs(m_Velocity[axis]) < 1) m_Velocity[axis] = 0;
            }
            m_Content.anchoredPosition = pos;
            m_PrevPosition = pos;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour { }

    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
        /// <summary>How far in from each edge (left, bottom, right, top) the clipping starts.</summary>
        [SerializeField] Vector4 m_Padding;
        public Vector4 padding { get => m_Padding; set => m_Padding = value; }
    }
}
