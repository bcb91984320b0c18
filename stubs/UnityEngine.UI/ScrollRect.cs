// Stand-in for Unity UI: ScrollRect moves its content inside the viewport by normalised position and by velocity (with inertia); the masks keep their settings (nothing is clipped, as nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] bool m_Inertia = true;
        [SerializeField] float m_DecelerationRate = 0.135f;
        Vector2 m_Velocity;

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

        /// <summary>The content keeps moving at its velocity, slowing by the deceleration rate each second.</summary>
        protected virtual void LateUpdate()
        {
            if (m_Content == null || m_Velocity == Vector2.zero) return;
            float dt = Time.unscaledDeltaTime;
            var pos = m_Content.anchoredPosition;
            for (int axis = 0; axis < 2; axis++)
            {
                if (axis == 0 ? !m_Horizontal : !m_Vertical) { m_Velocity[axis] = 0; continue; }
                pos[axis] += m_Velocity[axis] * dt;
                m_Velocity[axis] = m_Inertia ? m_Velocity[axis] * Mathf.Pow(m_DecelerationRate, dt) : 0;
                if (Mathf.Abs(m_Velocity[axis]) < 1) m_Velocity[axis] = 0;
            }
            m_Content.anchoredPosition = pos;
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
