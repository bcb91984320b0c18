/*
 * Geometry and scrolling helpers for UGUI. TransformBoundsTo maps a RectTransform's four world
 * corners into another transform's local space as an axis-aligned box, and every scroll
 * calculation builds on it. NormaliseScrollDistance turns a distance in viewport units into a
 * fraction of the scrollable range, the GetScrollPosition methods use that to turn the gap between
 * a target and a point into a normalised scroll position, and the ScrollTo and ScrollTowards
 * methods clamp and apply that position. EnsureVisibility works differently: it nudges the
 * content's local y by one child height when a child's pivot passes near the top or bottom edge.
 * Each helper exists twice, once for ScrollRect and once for UIScrollRect, with matching formulas.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

namespace UI
{
    public static class UIExtensions
    {
        /// <summary>
        /// Returns null when the object has a plain Transform rather than a RectTransform; the as
        /// cast does not throw.
        /// </summary>
        public static RectTransform GetRT(this GameObject go)
        {
            return go.transform as RectTransform;
        }

        public static RectTransform GetRT(this Component component)
        {
            return component.transform as RectTransform;
        }

        public static Bounds TransformBoundsTo(this RectTransform source, Transform target)
        {
            // A null source gives default Bounds, with zero centre and size; otherwise target must
            // be non-null because its matrix is read.
            var bounds = new Bounds();
            if (source != null)
            {
                source.GetWorldCorners(ms_Corners);
                // Despite the names, vecMax starts at the largest float and collects the
                // component-wise minimum of the corners, while vecMin collects the maximum; the
                // box is then built from those two extremes.
                var vecMax = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                var vecMin = new Vector3(float.MinValue, float.MinValue, float.MinValue);
                var matrix = target.worldToLocalMatrix;
                for (int i = 0; i < 4; i++)
                {
                    // MultiplyPoint3x4 applies the full affine matrix, so rotation and scale in
                    // both hierarchies are included; a rotated rect yields the box around its
                    // rotated corners.
                    Vector3 v = matrix.MultiplyPoint3x4(ms_Corners[i]);
                    vecMax = Vector3.Min(v, vecMax);
                    vecMin = Vector3.Max(v, vecMin);
                }
                // Starting from a zero-size box at one extreme and encapsulating the other gives
                // min and max exactly; for example, corners spanning (-50,-20) to (50,20) give
                // centre (0,0) and size (100,40).
                bounds = new Bounds(vecMax, Vector3.zero);
                bounds.Encapsulate(vecMin);
            }
            return bounds;
        }

        public static Canvas GetRootCanvas(this Component component)
        {
            // Finds the nearest Canvas on this object or its parents, then climbs to the topmost
            // one through rootCanvas; returns null when there is no canvas above.
            Canvas canvas = component.GetComponentInParent<Canvas>();
            if (canvas)
            {
                if (!canvas.isRootCanvas)
                {
                    return canvas.rootCanvas;
                }
                return canvas;
            }
            return null;
        }

        /// <summary>
        /// Scratch buffer shared by every TransformBoundsTo call so no array is allocated per call;
        /// its contents are only valid until the next call.
        /// </summary>
        private static readonly Vector3[] ms_Corners = new Vector3[4];

        // SCROLL RECT

        public static void EnsureVisibility(this ScrollRect scrollRect, RectTransform child, float padding = 0)
        {
            // The child's pivot in the scroll rect's local space; only y is used, so these
            // overloads handle vertical scrolling only.
            Vector2 contentPos = scrollRect.transform.InverseTransformPoint(child.transform.position);
            Rect rect = scrollRect.GetComponent<RectTransform>().rect;
            float scrollHeight = rect.height;
            float childHeight = child.rect.height;

            // The thresholds are half of height minus padding: with height 400 and padding 20,
            // content moves when the child's pivot y is above 190 or below -190.
            if (contentPos.y > (scrollHeight - padding) * 0.5f)
            {
                Vector3 localPos = scrollRect.content.localPosition;
                // Content shifts by one child height plus padding per call, not by the exact
                // overflow, so a child far outside the view needs repeated calls.
                scrollRect.content.localPosition = localPos.NewY(localPos.y - childHeight - padding);
            }
            if (contentPos.y < (-scrollHeight + padding) * 0.5f)
            {
                Vector3 localPos = scrollRect.content.localPosition;
                scrollRect.content.localPosition = localPos.NewY(localPos.y + childHeight + padding);
            }
        }

        public static void EnsureVisibility(this ScrollRect scrollRect, RectTransform child, float padding, float duration)
        {
            Vector2 contentPos = scrollRect.transform.InverseTransformPoint(child.transform.position);
            Rect rect = scrollRect.GetComponent<RectTransform>().rect;
            float scrollHeight = rect.height;
            float childHeight = child.rect.height;

            if (contentPos.y > (scrollHeight - padding) * 0.5f)
            {
                Vector3 localPos = scrollRect.content.localPosition;
                // The tween target is computed from the content position at call time, and
                // SetUpdate(true) makes DOTween run the tween on unscaled time, so it still plays
                // while Time.timeScale is zero.
                scrollRect.content.DOLocalMove(localPos.NewY(localPos.y - childHeight - padding), duration).SetUpdate(true);
            }
            if (contentPos.y < (-scrollHeight + padding) * 0.5f)
            {
                Vector3 localPos = scrollRect.content.localPosition;
                scrollRect.content.DOLocalMove(localPos.NewY(localPos.y + childHeight + padding), duration).SetUpdate(true);
            }
        }

        public static float NormaliseScrollDistance(this ScrollRect scrollRect, int axis, float distance)
        {
            // Falls back to the scroll rect's own RectTransform when no viewport is assigned.
            var viewport = scrollRect.viewport.Ref() ?? scrollRect.GetComponent<RectTransform>();
            var viewBounds = new Bounds(viewport.rect.center, viewport.rect.size);

            var content = scrollRect.content;
            // Content bounds are measured in viewport space; with no content, the default
            // zero-size box is used.
            var contentBounds = content != null ? content.TransformBoundsTo(viewport) : default;

            var contentSize = contentBounds.size[axis];
            var viewSize = viewBounds.size[axis];
            // Only the part of the content larger than the view can scroll. Example: content 1000
            // high, viewport 400 and distance 150 give 150 / 600 = 0.25. When the content is no
            // larger than the viewport, the divisor is zero or negative, so the result is
            // infinite, NaN or sign-reversed.
            var scrollableDistance = contentSize - viewSize;

            return distance / scrollableDistance;
        }

        /// <summary>
        /// Jumps straight to the centring position. Values are clamped to 0..1, so a target near an
        /// end stops at that end instead of over-scrolling. Only vertical scrolling is on by
        /// default.
        /// </summary>
        public static void ScrollToCentre(this ScrollRect scrollRect, RectTransform target, bool scrollH = false, bool scrollV = true)
        {
            var position = scrollRect.GetScrollPositionToCentre(target);
            if (scrollH)
            {
                scrollRect.horizontalNormalizedPosition = Mathf.Clamp(position.x, 0f, 1f);
            }
            if (scrollV)
            {
                scrollRect.verticalNormalizedPosition = Mathf.Clamp(position.y, 0f, 1f);
            }
        }

        public static void ScrollTowardsCentre(this ScrollRect scrollRect, RectTransform target, bool scrollH, bool scrollV)
        {
            var position = scrollRect.GetScrollPositionToCentre(target);
            if (scrollH)
            {
                // MoveTowards limits each call to unscaledDeltaTime, so when it is called every
                // frame the position travels at most one full scroll range per real second,
                // whatever the time scale.
                var x = Mathf.MoveTowards(scrollRect.horizontalNormalizedPosition, position.x, Time.unscaledDeltaTime);
                scrollRect.horizontalNormalizedPosition = Mathf.Clamp(x, 0f, 1f);
            }
            if (scrollV)
            {
                var y = Mathf.MoveTowards(scrollRect.verticalNormalizedPosition, position.y, Time.unscaledDeltaTime);
                scrollRect.verticalNormalizedPosition = Mathf.Clamp(y, 0f, 1f);
            }
        }

        public static Vector2 GetScrollPositionToCentre(this ScrollRect scrollRect, RectTransform target)
        {
            var viewport = scrollRect.viewport.Ref() ?? scrollRect.GetComponent<RectTransform>();
            var viewRect = viewport.rect;
            var targetBounds = target.TransformBoundsTo(viewport);

            // Both centres are in viewport local space. Vertical example: view centre y 0, target
            // centre y -150, scrollable distance 600. The offset of 150 normalises to 0.25, so
            // vPosition is the current position minus 0.25, which lowers the normalised position
            // to bring a target below the centre up.
            var hOffset = viewRect.center.x - targetBounds.center.x;
            var hPosition = scrollRect.horizontalNormalizedPosition - scrollRect.NormaliseScrollDistance(0, hOffset);

            var vOffset = viewRect.center.y - targetBounds.center.y;
            var vPosition = scrollRect.verticalNormalizedPosition - scrollRect.NormaliseScrollDistance(1, vOffset);

            // The result is not clamped and may lie outside 0..1; the ScrollTo and ScrollTowards
            // helpers clamp it.
            return new Vector2(hPosition, vPosition);
        }

        public static Vector2 GetScrollPositionToFocus(this ScrollRect scrollRect, RectTransform target, RectTransform focus)
        {
            var viewport = scrollRect.viewport.Ref() ?? scrollRect.GetComponent<RectTransform>();
            var focusBounds = focus.TransformBoundsTo(viewport);
            var targetBounds = target.TransformBoundsTo(viewport);

            // Same formula as centring, but aimed at the centre of focus instead of the viewport
            // centre, so the target ends up where focus currently is.
            var hOffset = focusBounds.center.x - targetBounds.center.x;
            var hPosition = scrollRect.horizontalNormalizedPosition - scrollRect.NormaliseScrollDistance(0, hOffset);

            var vOffset = focusBounds.center.y - targetBounds.center.y;
            var vPosition = scrollRect.verticalNormalizedPosition - scrollRect.NormaliseScrollDistance(1, vOffset);

            return new Vector2(hPosition, vPosition);
        }

        public static Vector2 GetScrollPositionToFocus(this ScrollRect scrollRect, RectTransform target, Vector2 focus)
        {
            var viewport = scrollRect.viewport.Ref() ?? scrollRect.GetComponent<RectTransform>();
            var targetBounds = target.TransformBoundsTo(viewport);

            // focus is a point in viewport local space and is compared directly with the target's
            // centre.
            var hOffset = focus.x - targetBounds.center.x;
            var hPosition = scrollRect.horizontalNormalizedPosition - scrollRect.NormaliseScrollDistance(0, hOffset);

            var vOffset = focus.y - targetBounds.center.y;
            var vPosition = scrollRect.verticalNormalizedPosition - scrollRect.NormaliseScrollDistance(1, vOffset);

            return new Vector2(hPosition, vPosition);
        }

        /// <summary>
        /// Mirrors the ScrollRect overload, reading UIScrollRect.Content instead of
        /// ScrollRect.content.
        /// </summary>
        public static void EnsureVisibility(this UIScrollRect scrollRect, RectTransform child, float padding = 0)
        {
            Vector2 contentPos = scrollRect.transform.InverseTransformPoint(child.transform.position);
            Rect rect = scrollRect.GetComponent<RectTransform>().rect;
            float scrollHeight = rect.height;
            float childHeight = child.rect.height;

            if (contentPos.y > (scrollHeight - padding) * 0.5f)
            {
                Vector3 localPos = scrollRect.Content.localPosition;
                scrollRect.Content.localPosition = localPos.NewY(localPos.y - childHeight - padding);
            }
            if (contentPos.y < (-scrollHeight + padding) * 0.5f)
            {
                Vector3 localPos = scrollRect.Content.localPosition;
                scrollRect.Content.localPosition = localPos.NewY(localPos.y + childHeight + padding);
            }
        }

        public static void EnsureVisibility(this UIScrollRect scrollRect, RectTransform child, float padding, float duration)
        {
            Vector2 contentPos = scrollRect.transform.InverseTransformPoint(child.transform.position);
            Rect rect = scrollRect.GetComponent<RectTransform>().rect;
            float scrollHeight = rect.height;
            float childHeight = child.rect.height;

            if (contentPos.y > (scrollHeight - padding) * 0.5f)
            {
                Vector3 localPos = scrollRect.Content.localPosition;
                scrollRect.Content.DOLocalMove(localPos.NewY(localPos.y - childHeight - padding), duration).SetUpdate(true);
            }
            if (contentPos.y < (-scrollHeight + padding) * 0.5f)
            {
                Vector3 localPos = scrollRect.Content.localPosition;
                scrollRect.Content.DOLocalMove(localPos.NewY(localPos.y + childHeight + padding), duration).SetUpdate(true);
            }
        }

        public static float NormaliseScrollDistance(this UIScrollRect scrollRect, int axis, float distance)
        {
            var viewport = scrollRect.Viewport.Ref() ?? scrollRect.GetComponent<RectTransform>();
            var viewBounds = new Bounds(viewport.rect.center, viewport.rect.size);

            var content = scrollRect.Content;
            var contentBounds = content != null ? content.TransformBoundsTo(viewport) : default;

            var contentSize = contentBounds.size[axis];
            var viewSize = viewBounds.size[axis];
            var scrollableDistance = contentSize - viewSize;

            return distance / scrollableDistance;
        }

        /// <summary>
        /// Unlike the ScrollRect overload, both axis flags must be given here, while
        /// ScrollTowardsCentre below carries the defaults instead.
        /// </summary>
        public static void ScrollToCentre(this UIScrollRect scrollRect, RectTransform target, bool scrollH, bool scrollV)
        {
            var position = scrollRect.GetScrollPositionToCentre(target);
            if (scrollH)
            {
                scrollRect.HorizontalNormalisedPosition = Mathf.Clamp(position.x, 0f, 1f);
            }
            if (scrollV)
            {
                scrollRect.VerticalNormalisedPosition = Mathf.Clamp(position.y, 0f, 1f);
            }
        }

        public static void ScrollTowardsCentre(this UIScrollRect scrollRect, RectTransform target, bool scrollH = false, bool scrollV = true)
        {
            var position = scrollRect.GetScrollPositionToCentre(target);
            if (scrollH)
            {
                var x = Mathf.MoveTowards(scrollRect.HorizontalNormalisedPosition, position.x, Time.unscaledDeltaTime);
                scrollRect.HorizontalNormalisedPosition = Mathf.Clamp(x, 0f, 1f);
            }
            if (scrollV)
            {
                var y = Mathf.MoveTowards(scrollRect.VerticalNormalisedPosition, position.y, Time.unscaledDeltaTime);
                scrollRect.VerticalNormalisedPosition = Mathf.Clamp(y, 0f, 1f);
            }
        }

        public static Vector2 GetScrollPositionToCentre(this UIScrollRect scrollRect, RectTransform target)
        {
            var viewport = scrollRect.Viewport.Ref() ?? scrollRect.GetComponent<RectTransform>();
            var viewRect = viewport.rect;
            var targetBounds = target.TransformBoundsTo(viewport);

            var hOffset = viewRect.center.x - targetBounds.center.x;
            var hPosition = scrollRect.HorizontalNormalisedPosition - scrollRect.NormaliseScrollDistance(0, hOffset);

            var vOffset = viewRect.center.y - targetBounds.center.y;
            var vPosition = scrollRect.VerticalNormalisedPosition - scrollRect.NormaliseScrollDistance(1, vOffset);

            return new Vector2(hPosition, vPosition);
        }

        public static Vector2 GetScrollPositionToFocus(this UIScrollRect scrollRect, RectTransform target, RectTransform focus)
        {
            var viewport = scrollRect.Viewport.Ref() ?? scrollRect.GetComponent<RectTransform>();
            var focusBounds = focus.TransformBoundsTo(viewport);
            var targetBounds = target.TransformBoundsTo(viewport);

            var hOffset = focusBounds.center.x - targetBounds.center.x;
            var hPosition = scrollRect.HorizontalNormalisedPosition - scrollRect.NormaliseScrollDistance(0, hOffset);

            var vOffset = focusBounds.center.y - targetBounds.center.y;
            var vPosition = scrollRect.VerticalNormalisedPosition - scrollRect.NormaliseScrollDistance(1, vOffset);

            return new Vector2(hPosition, vPosition);
        }

        public static Vector2 GetScrollPositionToFocus(this UIScrollRect scrollRect, RectTransform target, Vector2 focus)
        {
            var viewport = scrollRect.Viewport.Ref() ?? scrollRect.GetComponent<RectTransform>();
            var targetBounds = target.TransformBoundsTo(viewport);

            var hOffset = focus.x - targetBounds.center.x;
            var hPosition = scrollRect.HorizontalNormalisedPosition - scrollRect.NormaliseScrollDistance(0, hOffset);

            var vOffset = focus.y - targetBounds.center.y;
            var vPosition = scrollRect.VerticalNormalisedPosition - scrollRect.NormaliseScrollDistance(1, vOffset);

            return new Vector2(hPosition, vPosition);
        }
    }
}
