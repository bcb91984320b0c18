/*
 * Holds a float value kept inside a min–max range, optionally rounded to whole numbers, and draws
 * it by moving a fill and a handle along one of four directions. Changes come from code, from
 * pointer presses and drags, and from directional navigation on a UINavigable found on the same
 * object. They all pass through Set, which clamps, rounds, calls Sync and raises ValueChanged with
 * the current dragging flag. Sync draws the fill either through a Filled image's fillAmount or by
 * driving the fill's anchors, and it always drives the handle's anchors on the slider axis. It
 * clears the DrivenRectTransformTracker and registers the driven properties again on every call.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// UI element that can display and change a fill amount
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class UISlider : MonoBehaviour, IInitializePotentialDragHandler,
                            IBeginDragHandler, IDragHandler, IEndDragHandler,
                            IPointerDownHandler, ICanvasElement
    {
        /// <summary>Possible axes</summary>
        private enum Axes
        {
            /// <summary>
            /// The numeric values matter: UpdateDrag casts Axis to int to index Vector2 and Rect
            /// sizes, so Horizontal must stay 0 (x) and Vertical 1 (y).
            /// </summary>
            Horizontal,
            Vertical,
        }

        /// <summary>Possible directions</summary>
        private enum Directions
        {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom,
        }

        /// <summary>Event invoked when value changes</summary>
        public event Action<UISlider, float /* value */, bool /* isDragging */> ValueChanged =
            (a, b, c) => { };

        /// <summary>Gets or sets value</summary>
        public float Value
        {
            get
            {
                if (m_IsWholeNumbers)
                {
                    // Rounds on read as well as in Set, so a serialized fraction such as 2.6 reads
                    // as 3 before OnEnable has passed it through Set.
                    return Mathf.Round(m_Value);
                }
                else
                {
                    return m_Value;
                }
            }
            set
            {
                Set(value);
            }
        }

        /// <summary>Gets or sets the minimum value of the slider</summary>
        public float MinValue
        {
            get
            {
                return m_MinValue;
            }
            set
            {
                if (!Mathf.Approximately(m_MinValue, value))
                {
                    m_MinValue = value;
                    // Passing the stored value back through Set clamps it into the new range. For
                    // example, 0.8 becomes 0.5 when MaxValue drops to 0.5, and ValueChanged is
                    // raised. Sync is still needed when the value does not move, because the
                    // normalized fill fraction depends on the range.
                    Set(m_Value); // Reset value
                    Sync();
                }
            }
        }

        /// <summary>Gets or sets the maximum value of the slider</summary>
        public float MaxValue
        {
            get
            {
                return m_MaxValue;
            }
            set
            {
                if (!Mathf.Approximately(m_MaxValue, value))
                {
                    m_MaxValue = value;
                    Set(m_Value); // Reset value
                    Sync();
                }
            }
        }

        /// <summary>Gets or sets whether the value is rounded to whole numbers</summary>
        public bool IsWholeNumbers
        {
            get
            {
                return m_IsWholeNumbers;
            }
            set
            {
                if (m_IsWholeNumbers != value)
                {
                    m_IsWholeNumbers = value;
                    // Turning rounding on snaps the stored value, e.g. 2.4 becomes 2. Sync follows
                    // for the same reason as in the range setters.
                    Set(m_Value); // Reset value
                    Sync();
                }
            }
        }

        /// <summary>Gets or sets the value as a normalized 0-1</summary>
        public float NormalizedValue
        {
            get
            {
                // An empty range would make the fraction meaningless, so every value maps to 0 and
                // the fill reads empty.
                if (Mathf.Approximately(m_MinValue, m_MaxValue))
                {
                    return 0f;
                }
                // Reads the raw m_Value, not the rounded Value, and InverseLerp clamps to 0–1. For
                // example, range 0–10 with value 2.5 gives 0.25.
                return Mathf.InverseLerp(m_MinValue, m_MaxValue, m_Value);
            }
            set
            {
                // Goes through Value and Set, so the result is clamped and rounded. For example,
                // 0.26 on range 0–10 gives 2.6, or 3 with whole numbers on.
                Value = Mathf.Lerp(m_MinValue, m_MaxValue, value);
            }
        }

        /// <summary>
        /// Sets the value with possible raising an event
        /// </summary>
        public void Set(float value, bool raiseEvent = true)
        {
            // Clamping happens before rounding, so the rounded result is what gets compared and
            // stored.
            value = Mathf.Clamp(value, m_MinValue, m_MaxValue);
            if (m_IsWholeNumbers)
            {
                value = Mathf.Round(value);
            }
            // Changes within Mathf.Approximately are dropped completely: no store, no Sync, no
            // event. The event carries m_IsDragging so listeners can tell drag updates apart from
            // settled changes.
            if (!Mathf.Approximately(m_Value, value))
            {
                m_Value = value;
                Sync();
                if (raiseEvent)
                {
                    ValueChanged.Invoke(this, value, m_IsDragging);
                }
            }
        }

        /// <summary>Decrements the value to the lower step</summary>
        public float Decrement()
        {
            // Steps from the rounded Value. On range 0–1 without rounding the step is 0.1, so 0.5
            // becomes 0.4. At MinValue the clamp leaves the value unchanged and no event fires.
            // Returns the stored value after clamping.
            Set(Value - StepSize);
            return m_Value;
        }

        /// <summary>Increments the value to the raise step</summary>
        public float Increment()
        {
            Set(Value + StepSize);
            return m_Value;
        }

        /// <summary>Gets the slider axis</summary>
        private Axes Axis => m_Direction == Directions.LeftToRight ||
            m_Direction == Directions.RightToLeft ? Axes.Horizontal : Axes.Vertical;

        /// <summary>Gets whether value is reversed</summary>
        private bool ReverseValue => m_Direction == Directions.RightToLeft ||
            m_Direction == Directions.TopToBottom;

        /// <summary>Gets the step size by which to increment and decrement</summary>
        private float StepSize => m_IsWholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f; // 10%

        /// <summary>Gets reference to fill container</summary>
        private RectTransform FillContainer => m_FillContainer == null ?
            m_FillContainer = m_Fill.Ref()?.parent.GetRT() : m_FillContainer;

        /// <summary>Gets reference to handle container</summary>
        private RectTransform HandleContainer => m_HandleContainer == null ?
            m_HandleContainer = m_Handle.Ref()?.parent.GetRT() : m_HandleContainer;

        /// <summary>Gets the fill image</summary>
        private Image FillImage => m_FillImage = m_FillImage == null ?
            m_FillImage = m_Fill.Ref()?.GetComponent<Image>() : m_FillImage;

        protected void OnEnable()
        {
            // The navigable is looked up on every enable and unsubscribed in OnDisable, so the
            // handlers are attached only while the slider is enabled.
            m_Navigable = GetComponent<UINavigable>();
            if (m_Navigable != null)
            {
                m_Navigable.LeftNavigated += Navigable_LeftNavigated;
                m_Navigable.RightNavigated += Navigable_RightNavigated;
                m_Navigable.UpNavigated += Navigable_UpNavigated;
                m_Navigable.DownNavigated += Navigable_DownNavigated;
            }
            // Silently clamps and rounds the serialized value. The extra Sync covers the case
            // where Set found no change and so did not draw.
            Set(m_Value, false);
            Sync();
        }

        protected void OnDisable()
        {
            // Releases the driven anchor properties of the fill and handle while the slider is
            // disabled.
            m_Tracker.Clear();

            if (m_Navigable != null)
            {
                m_Navigable.LeftNavigated -= Navigable_LeftNavigated;
                m_Navigable.RightNavigated -= Navigable_RightNavigated;
                m_Navigable.UpNavigated -= Navigable_UpNavigated;
                m_Navigable.DownNavigated -= Navigable_DownNavigated;
            }
        }

        protected void OnRectTransformDimensionsChange()
        {
            Sync();
        }

        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            // Turning off the drag threshold makes the drag events start on the first pointer
            // movement, so the slider tracks the pointer without a dead zone.
            eventData.useDragThreshold = false;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Sets the flag without checking MayDrag, so ValueChanged events raised during any
            // drag report isDragging as true.
            m_IsDragging = true;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (MayDrag(eventData))
            {
                UpdateDrag(eventData, eventData.pressEventCamera);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (m_IsDragging)
            {
                m_IsDragging = false;
                // Fires even when the value did not change during the drag, passing isDragging as
                // false, so listeners that wait for the drag to end always get a final call.
                ValueChanged.Invoke(this, Value, m_IsDragging); // Trigger update on drag end
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData))
            {
                return;
            }

            // Uses the position where the press raycast hit, not the current pointer position.
            Vector2 screenPosition = eventData.pointerPressRaycast.screenPosition;
            bool clickInClickRect = m_ClickRect == null ||
                RectTransformUtility.RectangleContainsScreenPoint(
                m_ClickRect, screenPosition, eventData.pressEventCamera);
            bool clickInHandle = m_Handle != null &&
                RectTransformUtility.RectangleContainsScreenPoint(
                m_Handle, screenPosition, eventData.pressEventCamera);
            // A press on the handle only records where inside the handle it landed, relative to
            // the handle's pivot. Later drags subtract this offset, so the handle does not jump to
            // centre on the pointer. A press elsewhere in the click rect, or anywhere when no
            // click rect is set, jumps the value at once with a zero offset.
            m_Offset = Vector2.zero;
            if (clickInHandle)
            {
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    m_Handle, screenPosition, eventData.pressEventCamera, out Vector2 localMousePos))
                {
                    m_Offset = localMousePos;
                }
            }
            else if (clickInClickRect)
            {
                UpdateDrag(eventData, eventData.pressEventCamera);
            }
        }

        public void Rebuild(CanvasUpdate executing)
        {
            Sync();
        }

        public void LayoutComplete()
        {
        }

        public void GraphicUpdateComplete()
        {
        }

        public bool IsDestroyed()
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, which
            // lets the canvas skip rebuilding a destroyed slider.
            return this == null;
        }

        [Header("Components")]

        /// <summary>Rect transform whose area to accept clicks from</summary>
        [SerializeField]
        private RectTransform m_ClickRect;

        /// <summary>Rect transform filling the slider</summary>
        [SerializeField]
        private RectTransform m_Fill;

        /// <summary>Rect transform handle at the end of the fill</summary>
        [SerializeField]
        private RectTransform m_Handle;

        [Header("Settings")]

        /// <summary>Direction of the slider</summary>
        [SerializeField]
        private Directions m_Direction;

        /// <summary>Current value of the slider</summary>
        [SerializeField]
        private float m_Value = 0.5f;

        /// <summary>Minimum possible value</summary>
        [SerializeField]
        private float m_MinValue;

        /// <summary>Maximum possible value</summary>
        [SerializeField]
        private float m_MaxValue = 1f;

        /// <summary>Whether values are whole numbers</summary>
        [SerializeField]
        private bool m_IsWholeNumbers;

        // Navigable
        private UINavigable m_Navigable;

        // Fill image
        private Image m_FillImage;

        // Fill container
        private RectTransform m_FillContainer;

        // Handle container
        private RectTransform m_HandleContainer;

        // Whether is dragging
        private bool m_IsDragging;

        // Offset of the pointer within the handle
        private Vector2 m_Offset;

        // Rect transform tracker
        private DrivenRectTransformTracker m_Tracker;

        /// <summary>Triggered when a navigation event is performed on navigable</summary>
        private void Navigable_LeftNavigated(UINavigable.NavigationResult result)
        {
            // Left moves the value toward the left end: it decrements a LeftToRight slider and
            // increments a RightToLeft one. Vertical sliders ignore left and right, just as
            // horizontal ones ignore up and down below.
            switch (m_Direction)
            {
                case Directions.LeftToRight: Decrement(); break;
                case Directions.RightToLeft: Increment(); break;
                default: break;
            }
        }

        private void Navigable_RightNavigated(UINavigable.NavigationResult result)
        {
            switch (m_Direction)
            {
                case Directions.LeftToRight: Increment(); break;
                case Directions.RightToLeft: Decrement(); break;
                default: break;
            }
        }

        private void Navigable_UpNavigated(UINavigable.NavigationResult result)
        {
            switch (m_Direction)
            {
                case Directions.BottomToTop: Increment(); break;
                case Directions.TopToBottom: Decrement(); break;
                default: break;
            }
        }

        private void Navigable_DownNavigated(UINavigable.NavigationResult result)
        {
            switch (m_Direction)
            {
                case Directions.BottomToTop: Decrement(); break;
                case Directions.TopToBottom: Increment(); break;
                default: break;
            }
        }

        /// <summary>Syncs state with visual</summary>
        private void Sync()
        {
            var fillContainer = FillContainer;
            var handleContainer = HandleContainer;
            var fillImage = FillImage;

            // Clearing and then adding again keeps the tracker's driven set equal to what this
            // call actually writes.
            m_Tracker.Clear();
            if (fillContainer != null)
            {
                if (fillImage != null && fillImage.type == Image.Type.Filled)
                {
                    // With a Filled image, only fillAmount is set, with the unreversed normalized
                    // value, and the fill's anchors are left undriven.
                    fillImage.fillAmount = NormalizedValue;
                }
                else
                {
                    m_Tracker.Add(this, m_Fill,
                        DrivenTransformProperties.AnchorMinX | DrivenTransformProperties.AnchorMinY |
                        DrivenTransformProperties.AnchorMaxX | DrivenTransformProperties.AnchorMaxY);
                    // Reversed directions grow the fill from the opposite edge. For example,
                    // RightToLeft at normalized 0.3 gives an amount of 0.7, so anchorMin.x is 0.7
                    // and anchorMax.x is 1, and the fill covers the right 30%.
                    float amount = ReverseValue ? 1f - NormalizedValue : NormalizedValue;
                    Vector2 anchorMin = Vector2.zero;
                    Vector2 anchorMax = Vector2.one;
                    switch (m_Direction)
                    {
                        case Directions.LeftToRight: anchorMax.x = amount; break;
                        case Directions.RightToLeft: anchorMin.x = amount; break;
                        case Directions.BottomToTop: anchorMax.y = amount; break;
                        case Directions.TopToBottom: anchorMin.y = amount; break;
                    }
                    m_Fill.anchorMin = anchorMin;
                    m_Fill.anchorMax = anchorMax;
                    // Zeroing the anchored position keeps the fill on its anchors; sizeDelta is
                    // left as authored.
                    m_Fill.anchoredPosition = Vector2.zero;
                }
            }
            if (handleContainer != null)
            {
                // The handle uses the same reversed amount, but only the anchor component on the
                // slider axis is overwritten; the other axis keeps its authored anchors.
                float amount = ReverseValue ? 1f - NormalizedValue : NormalizedValue;
                switch (m_Direction)
                {
                    case Directions.LeftToRight:
                    case Directions.RightToLeft:
                    {
                        m_Tracker.Add(this, m_Handle, DrivenTransformProperties.AnchorMinX);
                        m_Tracker.Add(this, m_Handle, DrivenTransformProperties.AnchorMaxX);
                        m_Handle.anchorMin = Util.NewX(m_Handle.anchorMin, amount);
                        m_Handle.anchorMax = Util.NewX(m_Handle.anchorMax, amount);
                        break;
                    }
                    case Directions.BottomToTop:
                    case Directions.TopToBottom:
                    {
                        m_Tracker.Add(this, m_Handle, DrivenTransformProperties.AnchorMinY);
                        m_Tracker.Add(this, m_Handle, DrivenTransformProperties.AnchorMaxY);
                        m_Handle.anchorMin = Util.NewY(m_Handle.anchorMin, amount);
                        m_Handle.anchorMax = Util.NewY(m_Handle.anchorMax, amount);
                        break;
                    }
                }
            }
        }

        /// <summary>Updates when being dragged</summary>
        private void UpdateDrag(PointerEventData eventData, Camera cam)
        {
            var fillContainer = FillContainer;
            // Without a handle, drags are measured against the fill container instead.
            var handleContainer = HandleContainer.Ref() ?? fillContainer;
            if (handleContainer != null)
            {
                Rect canvasRect = handleContainer.rect;
                // A zero size on the slider axis would divide by zero below, so the drag is
                // ignored in that case.
                if (canvasRect.size[(int)Axis] > 0f && RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    handleContainer, eventData.position, cam, out Vector2 localCursor))
                {
                    // A rect's position is its minimum corner in local space, so this turns the
                    // cursor into a distance from the left or bottom edge. For example, a 200-wide
                    // rect spans -100 to 100, so a cursor at 20 becomes 120, then 0.6, or 0.4 when
                    // reversed.
                    localCursor -= handleContainer.rect.position;
                    float val = Mathf.Clamp01((localCursor - m_Offset)[(int)Axis] /
                        canvasRect.size[(int)Axis]);

                    // Assigning through NormalizedValue applies clamping, rounding, Sync and the
                    // ValueChanged event.
                    NormalizedValue = ReverseValue ? 1f - val : val;
                }
            }
        }

        /// <summary>Performs checks to see whether can drag with event data</summary>
        private bool MayDrag(PointerEventData eventData)
        {
            // Accepts only the left button on an active, enabled and interactable slider. The
            // press point, not the current pointer, must lie in the click rect (or no click rect
            // is set) or in the handle, so a drag that began in bounds keeps working after the
            // pointer leaves.
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled &&
                InteractableHelper.IsInteractable(gameObject))
            {
                Vector2 screenPosition = eventData.pointerPressRaycast.screenPosition;
                bool clickInClickRect = m_ClickRect == null ||
                    RectTransformUtility.RectangleContainsScreenPoint(
                        m_ClickRect, screenPosition, eventData.pressEventCamera);
                bool clickInHandle = m_Handle != null &&
                    RectTransformUtility.RectangleContainsScreenPoint(
                        m_Handle, screenPosition, eventData.pressEventCamera);
                return clickInClickRect || clickInHandle;
            }
            return false;
        }
    }
}
