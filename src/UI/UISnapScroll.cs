using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// UI element that allows scrolling of children with snapping on the
    /// nearest one to the centre when done
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(ScrollRect), typeof(CanvasGroup))]
    public class UISnapScroll : MonoBehaviour, IBeginDragHandler, IEndDragHandler
    {
        /// <summary>Event invoked when value changes</summary>
        public event Action<UISnapScroll, int /* ID */> ValueChanged = (a, b) => { };

        /// <summary>Gets or sets the scroll value as an ID</summary>
        public int CurrentID
        {
            get
            {
                return m_CurrentID;
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>Gets item at ID</summary>
        public RectTransform GetItemByID(int itemID)
        {
            // Out-of-range IDs, including -1, return null so callers can skip them.
            if (itemID >= 0 && itemID < m_Content.childCount)
            {
                return m_Content.GetChild(itemID).Ref()?.GetRT();
            }
            return null;
        }

        /// <summary>Gets scroll rect</summary>
        public ScrollRect ScrollRect => m_ScrollRect;

        /// <summary>Gets velocity</summary>
        public float Velocity => m_ScrollRect.velocity.x;

        /// <summary>Gets whether is moving</summary>
        public bool IsMoving => !Mathf.Approximately(Velocity, 0);

        /// <summary>Gets whether is dragging</summary>
        public bool IsDragging => m_IsDragging;

        protected void Awake()
        {
            m_ScrollRect = GetComponent<ScrollRect>();
            m_Content = m_ScrollRect.Ref()?.content;
        }

        private void Start()
        {
            // Jumps straight to the selected item on start instead of scrolling there visibly.
            RectTransform item = GetItemByID(m_CurrentID);
            if (item != null)
            {
                Vector2 pos = UIExtensions.GetScrollPositionToCentre(m_ScrollRect, item);
                // Infinite results are skipped; assigning them would break the scroll position.
                if (!float.IsInfinity(pos.x))
                {
                    m_ScrollRect.horizontalNormalizedPosition = pos.x;
                }
            }
        }

        private void LateUpdate()
        {
            if (m_IsDragging)
            {
                // While dragging, the selection follows whichever item is under the centre,
                // raising ValueChanged as it changes.
                int nearest = GetNearestItemToCentre();
                if (nearest != m_CurrentID)
                {
                    // If the content has no children the nearest is -1, which is stored as the
                    // current ID.
                    SetValue(nearest);
                }
            }

            if (!m_IsDragging)
            {
                RectTransform item = GetItemByID(m_CurrentID);
                if (item != null)
                {
                    Vector2 pos = UIExtensions.GetScrollPositionToCentre(m_ScrollRect, item);
                    if (!float.IsInfinity(pos.x))
                    {
                        RectTransform viewport = m_ScrollRect.viewport != null
                            ? m_ScrollRect.viewport : m_ScrollRect.GetRT();
                        var contentWidth = m_Content.rect.width - viewport.rect.width;
                        // Only the velocity that SmoothDamp writes to m_Velocity is used; the
                        // returned position is dropped and ScrollRect moves the content itself.
                        // Positions are scaled by the scrollable width (content minus viewport)
                        // so the 0.1 s smoothing works in pixels.
                        Mathf.SmoothDamp(m_ScrollRect.horizontalNormalizedPosition * contentWidth,
                            pos.x * contentWidth, ref m_Velocity, 0.1f, float.MaxValue,
                            Time.unscaledDeltaTime);
                        // The sign is flipped because positive ScrollRect velocity moves content
                        // right, which lowers the normalized position.
                        m_ScrollRect.velocity = Util.NewX(m_ScrollRect.velocity, -m_Velocity);
                    }
                }
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            m_IsDragging = true;
        }

        public void OnEndDrag(PointerEventData data)
        {
            // Seeds the snap with the current fling velocity so release continues smoothly into
            // the snap.
            m_Velocity = -m_ScrollRect.velocity.x;
            m_IsDragging = false;
        }

        /// <summary>Value as an ID</summary>
        [SerializeField]
        private int m_CurrentID;

        // Referenced scroll rect
        private ScrollRect m_ScrollRect;

        // Scroll rect Content
        private RectTransform m_Content;

        // Whether is currently dragging
        private bool m_IsDragging;

        // Velocity
        private float m_Velocity;

        /// <summary>Sets value and triggers change event</summary>
        public void SetValue(int value)
        {
            // Setting the same ID raises no event, and the value is not range-checked.
            if (m_CurrentID != value)
            {
                m_CurrentID = value;
                ValueChanged.Invoke(this, m_CurrentID);
            }
        }

        /// <summary>Gets the ID of the item nearest to the viewport centre</summary>
        private int GetNearestItemToCentre()
        {
            // The centre in the scroll rect's own local space, which item bounds are converted
            // into below.
            Vector2 itemCentre = m_ScrollRect.GetRT().rect.center;
            int nearestIndex = -1;
            float nearestDist = float.MaxValue;
            for (int i = 0; i < m_Content.childCount; i++)
            {
                // Assumes every child has a RectTransform; a null item would throw on the next
                // line.
                var item = m_Content.GetChild(i).Ref()?.GetRT();
                Vector2 worldSpacePos = item.TransformBoundsTo(m_ScrollRect.GetRT()).center;
                float distSqr = (worldSpacePos - itemCentre).sqrMagnitude;
                // Strict less-than means that on equal distance the lower index wins.
                if (distSqr < nearestDist)
                {
                    nearestIndex = i;
                    nearestDist = distSqr;
                }
            }
            return nearestIndex;
        }
    }
}
