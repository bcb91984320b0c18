/*
 * Implements a draggable scrollbar that sizes and places its handle only by driving the handle's
 * anchors inside the parent rect. A normalized value is the single source of truth, and it can be
 * snapped to a number of steps. Setters store it, UpdateVisuals turns it into an anchor range
 * along the axis implied by the direction, and OnValueChanged tells listeners. Pressing on the
 * track starts a per-frame coroutine that jumps one handle size toward the pointer until release
 * or drag start, while dragging maps the cursor back to a value. Both dragging and visuals need
 * the container rect, which is cached from the handle's parent.
 */
using Fentafen;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections;

namespace UI
{
    [ExecuteAlways]
    [RequireComponent(typeof(RectTransform))]
    public class UIScrollbar : MonoBehaviour, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler, IPointerDownHandler, IPointerUpHandler, ICanvasElement
    {
        [HeaderAttribute("Components")]
        [SerializeField]
        private RectTransform m_HandleRect;

        [HeaderAttribute("Settings")]
        [SerializeField]
        private Directions m_Direction = Directions.LeftToRight;
        [SerializeField, RangeAttribute(0f, 1f)]
        private float m_Value;
        [SerializeField, RangeAttribute(0f, 1f)]
        private float m_Size = 0.2f;
        [SerializeField, RangeAttribute(0, 11)]
        private int m_NumberOfSteps;

        // Private fields
        private RectTransform m_ContainerRect;
		/// <summary>
		/// Marks the handle's anchor components as driven by this component while enabled, so they
		/// are set from code rather than edited by hand.
		/// </summary>
		private DrivenRectTransformTracker m_Tracker;
		/// <summary>
		/// Distance from the handle's center to where the drag grabbed it, so the handle keeps its
		/// grip point instead of jumping to center under the cursor.
		/// </summary>
		private Vector2 m_Offset = Vector2.zero;
		private Coroutine m_PointerDownRepeat;
        /// <summary>
        /// True from pointer-down until pointer-up or drag start; the click-repeat coroutine loops
        /// only while it stays true.
        /// </summary>
        private bool isPointerDownAndNotDragging = false;
        private bool m_DelayedUpdateVisuals = false;

        [HeaderAttribute("Events")]
        [SerializeField]
        private ScrollEvent m_OnValueChanged = new ScrollEvent();


        protected virtual void Update()
        {
            if (m_DelayedUpdateVisuals)
            {
                m_DelayedUpdateVisuals = false;
                UpdateVisuals();
            }
        }

        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            // Clearing the flag here ends the click-repeat loop, so track paging stops once the
            // press turns into a drag.
            isPointerDownAndNotDragging = false;

            if (!MayDrag(eventData))
                return;

            if (m_ContainerRect == null)
                return;

            // A drag that starts off the handle keeps a zero offset, so the handle centers on the
            // cursor.
            m_Offset = Vector2.zero;
            if (RectTransformUtility.RectangleContainsScreenPoint(
                    m_HandleRect, eventData.position, eventData.enterEventCamera))
            {
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                        m_HandleRect, eventData.position, eventData.pressEventCamera, out var localMousePos))
                {
                    m_Offset = localMousePos - m_HandleRect.rect.center;
                }
            }
        }

        void ICanvasElement.LayoutComplete() { }
        void ICanvasElement.GraphicUpdateComplete() { }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            if (!MayDrag(eventData))
                return;

            if (m_ContainerRect != null)
                UpdateDrag(eventData);
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData))
                return;

            isPointerDownAndNotDragging = true;
            m_PointerDownRepeat = StartCoroutine(ClickRepeat_Coroutine(eventData));
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            isPointerDownAndNotDragging = false;
        }

        void IInitializePotentialDragHandler.OnInitializePotentialDrag(PointerEventData eventData)
        {
            // Without the drag threshold the drag begins on the first movement, so paging hands
            // over to dragging at once.
            eventData.useDragThreshold = false;
        }

        public virtual void Rebuild(CanvasUpdate executing) { }
        /// <summary>
        /// Relies on Unity's overloaded equality, which reports a destroyed component as null.
        /// </summary>
        public bool IsDestroyed() => this == null;

        public virtual bool IsActive() => isActiveAndEnabled;

        protected UIScrollbar()
        { }

        public RectTransform HandleRect
        {
            get { return m_HandleRect; }
            set
            {
                if (SetPropertyUtility.SetClass(ref m_HandleRect, value))
                {
                    UpdateCachedReferences();
                    UpdateVisuals();
                }
            }
        }

        public Directions Direction
        {
            get { return m_Direction; }
            set
            {
                if (SetPropertyUtility.SetStruct(ref m_Direction, value))
                {
                    UpdateVisuals();
                }
            }
        }

        public float Value
        {
            get
            {
                // The field keeps the raw value and snapping happens on read: with 5 steps a
                // stored 0.3 gives round(0.3 * 4) / 4 = 1 / 4 = 0.25.
                var val = m_Value;

                if (m_NumberOfSteps > 1)
                    val = Mathf.Round(val * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);

                return val;
            }
            set { Set(value); }
        }

        public float Size
        {
            get { return m_Size; }
            set
            {
                // Clamping keeps the handle no longer than the container.
                if (SetPropertyUtility.SetStruct(ref m_Size, Mathf.Clamp01(value)))
                    UpdateVisuals();
            }
        }

        public int NumberOfSteps
        {
            get { return m_NumberOfSteps; }
            set
            {
                if (SetPropertyUtility.SetStruct(ref m_NumberOfSteps, value))
                {
                    // Re-running Set with the stored raw value lets listeners hear of a change in
                    // its snapped result under the new step count.
                    Set(m_Value);
                    UpdateVisuals();
                }
            }
        }

        public float StepSize
        {
            // Without steps the increment falls back to a tenth of the range; with 11 steps it is
            // 1 / 10 = 0.1 as well.
            get { return m_NumberOfSteps > 1 ? 1f / (m_NumberOfSteps - 1) : 0.1f; }
        }

        public ScrollEvent OnValueChanged { get { return m_OnValueChanged; } }

        public void Set(float value, bool raiseEvent = true)
        {
            var oldValue = m_Value;
            m_Value = value;

            // The previous raw field is compared with the new snapped Value; when they are
            // approximately equal, neither visuals nor listeners are updated.
            if (Mathf.Approximately(oldValue, Value))
                return;

            UpdateVisuals();
            if (raiseEvent)
            {
                UISystemProfilerApi.AddMarker("Scrollbar.value", this);
                m_OnValueChanged.Invoke(this, Value);
            }
        }

        public void SetDirection(Directions direction, bool includeRectLayouts)
        {
            // Axis and reverse flag are captured first so only what changed is flipped;
            // LeftToRight to TopToBottom flips the axes and then the vertical axis.
            var oldAxis = Axis;
            var oldReverse = ReverseValue;
            Direction = direction;

            if (!includeRectLayouts)
                return;

            if (Axis != oldAxis)
                RectTransformUtility.FlipLayoutAxes(transform as RectTransform, true, true);
            if (ReverseValue != oldReverse)
                RectTransformUtility.FlipLayoutOnAxis(transform as RectTransform, (int)Axis, true, true);
        }

        /// <summary>
        /// The values double as Vector2 component indices, x = 0 and y = 1, which UpdateVisuals and
        /// SetDirection rely on.
        /// </summary>
        private enum Axes
        {
            Horizontal = 0,
            Vertical = 1
        }

        public enum Directions
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom,
        }

        private void UpdateCachedReferences()
        {
            // Without a parent there is no container, and dragging and visuals are skipped until
            // one exists.
            if (m_HandleRect && m_HandleRect.parent)
                m_ContainerRect = m_HandleRect.parent.GetComponent<RectTransform>();
            else
                m_ContainerRect = null;
        }

        [System.Serializable]
        public class ScrollEvent : UnityEvent<UIScrollbar, float>
        { }

        protected void OnEnable()
        {
            UpdateCachedReferences();
            // raiseEvent is false so enabling never notifies listeners; it only reconciles the
            // stored value with its snapped form.
            Set(m_Value, false);
            // Update rects
            UpdateVisuals();
        }

        protected void OnDisable()
        {
            // Releases the driven anchors so they become editable while disabled.
            m_Tracker.Clear();
        }

        protected void OnRectTransformDimensionsChange()
        {
            if (!IsActive())
                return;

            UpdateVisuals();
        }

        private Axes Axis
        {
            get { return (m_Direction == Directions.LeftToRight || m_Direction == Directions.RightToLeft) ? Axes.Horizontal : Axes.Vertical; }
        }

        private bool ReverseValue
        {
            get { return m_Direction == Directions.RightToLeft || m_Direction == Directions.TopToBottom; }
        }

        private void UpdateVisuals()
        {
            // Clearing first drops any previously tracked handle, so only the current one ends up
            // driven.
            m_Tracker.Clear();

            if (m_ContainerRect != null)
            {
                m_Tracker.Add(this, m_HandleRect,
                    DrivenTransformProperties.AnchorMaxX | DrivenTransformProperties.AnchorMinX | DrivenTransformProperties.AnchorMaxY | DrivenTransformProperties.AnchorMinY);
                // The cross axis keeps anchors 0 and 1 so the handle fills the container's
                // thickness.
                Vector2 anchorMin = Vector2.zero;
                Vector2 anchorMax = Vector2.one;

                // The handle moves within the space it doesn't occupy: Value 0.5 with Size 0.2
                // gives handleValue 0.4 and anchors 0.4 to 0.6, while Value 1 gives 0.8 to 1.
                var handleValue = Mathf.Clamp01(Value) * (1.0f - Size);
                if (ReverseValue)
                {
                    // Reversed directions mirror the range from the far end, so Value 1 with Size
                    // 0.2 spans 0 to 0.2.
                    anchorMin[(int) Axis] = 1 - handleValue - Size;
                    anchorMax[(int) Axis] = 1 - handleValue;
                }
                else
                {
                    anchorMin[(int) Axis] = handleValue;
                    anchorMax[(int) Axis] = handleValue + Size;
                }

                m_HandleRect.anchorMin = anchorMin;
                m_HandleRect.anchorMax = anchorMax;
            }
        }

        private void UpdateDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            if (m_ContainerRect == null)
                return;

            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    m_ContainerRect, eventData.position, eventData.pressEventCamera, out var localCursor))
            {
                // Cursor minus the grab offset is where the handle center belongs; subtracting the
                // container's lower-left corner and half the anchored span gives the handle's
                // lower or left edge. The anchored span is the handle's rect size minus its
                // sizeDelta, because the anchors are driven.
                Vector2 handleCorner = localCursor - m_Offset - m_ContainerRect.rect.position - (m_HandleRect.rect.size - m_HandleRect.sizeDelta) * 0.5f;
                // Only the track length not covered by the handle maps to 0–1: a 200-unit
                // container with Size 0.2 leaves 160, so an edge at x = 80 gives 0.5 for
                // LeftToRight.
                float remainingSize = ((Axis == 0) ? m_ContainerRect.rect.width : m_ContainerRect.rect.height) * (1f - Size);
                // A full-size handle leaves no travel, so the drag is ignored rather than divided
                // by zero.
                if (remainingSize <= 0.0f)
                    return;
                DoUpdateDrag(handleCorner, remainingSize);
            }
        }

        private void DoUpdateDrag(Vector2 handleCorner, float remainingSize)
        {
            switch (m_Direction)
            {
                case Directions.LeftToRight:
                    Set(Mathf.Clamp01(handleCorner.x / remainingSize));
                    break;
                case Directions.RightToLeft:
                    // Reversed directions invert the fraction: an edge at 40 of 160 gives 1 - 0.25
                    // = 0.75.
                    Set(Mathf.Clamp01(1f - handleCorner.x / remainingSize));
                    break;
                case Directions.BottomToTop:
                    Set(Mathf.Clamp01(handleCorner.y / remainingSize));
                    break;
                case Directions.TopToBottom:
                    Set(Mathf.Clamp01(1f - handleCorner.y / remainingSize));
                    break;
            }
        }

        private bool MayDrag(PointerEventData eventData)
        {
            // Shared gate for press and drag: an active component, an interactable hierarchy
            // according to InteractableHelper and the left button are all required.
            if (!IsActive() || !InteractableHelper.IsInteractable(gameObject) || eventData.button != PointerEventData.InputButton.Left)
                return false;
            return true;
        }

        private IEnumerator ClickRepeat_Coroutine(PointerEventData eventData)
        {
            while (isPointerDownAndNotDragging)
            {
                // Only presses on the track page, and a press on the handle waits for a drag. The
                // local point is relative to the handle's pivot, so its sign on the axis tells
                // which side the pointer is on.
                if (!RectTransformUtility.RectangleContainsScreenPoint(m_HandleRect, eventData.position, eventData.enterEventCamera)
                    && RectTransformUtility.ScreenPointToLocalPointInRectangle(m_HandleRect, eventData.position, eventData.pressEventCamera, out var localMousePos))
                {
                    var axisMousePos = Axis == 0 ? localMousePos.x : localMousePos.y;
                    // For LeftToRight with Size 0.2 and Value 0.5, a press left of the handle
                    // gives step 0.2 and Value becomes 0.3. Reversed directions flip the sign, and
                    // each write goes through Set and may raise OnValueChanged.
                    var step = axisMousePos < 0 ? Size : -Size;
                    this.Value += ReverseValue ? step : -step;
                }

                // One page per frame while the press is held.
                yield return new WaitForEndOfFrame();
            }

            StopCoroutine(m_PointerDownRepeat);
        }

        public void OnMove(AxisEventData eventData)
        { }

        Transform ICanvasElement.transform => transform;
    }
}
