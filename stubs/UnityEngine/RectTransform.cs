// Stand-in for the Unity engine: RectTransform (anchors, pivot, size, the rect worked out from the parent's rect), its tracker and RectTransformUtility.
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get => m_AnchorMin; set => Keep(() => m_AnchorMin = value); }
        public Vector2 anchorMax { get => m_AnchorMax; set => Keep(() => m_AnchorMax = value); }
        public Vector2 sizeDelta { get => m_SizeDelta; set => Keep(() => m_SizeDelta = value); }
        public Vector2 pivot { get => m_Pivot; set => Keep(() => m_Pivot = value); }

        /// <summary>Makes a change while this rect and the rects under it keep their anchoredPosition, as the engine's do: they move with their anchors.</summary>
        void Keep(Action change)
        {
            var rects = new System.Collections.Generic.List<(RectTransform rt, Vector2 pos)>();
            foreach (var t in SelfAndDescendants()) if (t is RectTransform rt) rects.Add((rt, rt.anchoredPosition));
            change();
            foreach (var (rt, pos) in rects) rt.anchoredPosition = pos;
            Changed();
        }

        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

        /// <summary>The point in the parent's space that anchoredPosition is measured from: the anchors' box, at the pivot's fraction.</summary>
        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                var min = pr.min + Vector2.Scale(pr.size, m_AnchorMin);
                var max = pr.min + Vector2.Scale(pr.size, m_AnchorMax);
                return min + Vector2.Scale(max - min, m_Pivot);
            }
        }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference;
            set { var r = AnchorReference; localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z); }
        }

        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(ParentRect.size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-Vector2.Scale(size, m_Pivot), size);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                var offset = value - offsetMin;
                var pos = anchoredPosition;
                sizeDelta -= offset;
                anchoredPosition = pos + Vector2.Scale(offset, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                var offset = value - offsetMax;
                var pos = anchoredPosition;
                sizeDelta += offset;
                anchoredPosition = pos + Vector2.Scale(offset, m_Pivot);
            }
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0));
        }

        /// <summary>Tells the components of this object and its children, as the engine does, that the rect changed.</summary>
        void Changed()
        {
            if (gameObject == null) return;
            foreach (var t in SelfAndDescendants())
                foreach (var mb in t.gameObject.GetComponents<MonoBehaviour>())
                    if (mb.isActiveAndEnabled) Lifecycle.Call(mb, "OnRectTransformDimensionsChange");
        }
    }

    [Flags]
    public enum DrivenTransformProperties
    {
        None = 0, AnchoredPositionX = 2, AnchoredPositionY = 4, AnchorMinX = 128, AnchorMinY = 256, AnchorMaxX = 512, AnchorMaxY = 1024,
        SizeDeltaX = 4096, SizeDeltaY = 8192, PivotX = 16384, PivotY = 32768
    }

    /// <summary>Marks rect properties as driven by a component; it only keeps the marks, as nothing is edited here.</summary>
    public struct DrivenRectTransformTracker
    {
        System.Collections.Generic.List<RectTransform> driven;
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) => (driven ??= new System.Collections.Generic.List<RectTransform>()).Add(rectTransform);
        public void Clear() => driven?.Clear();
    }

    public static partial class RectTransformUtility
    {
        /// <summary>Swaps the x and y of anchors, pivot, position and size of the rect (and of its children's when asked).</summary>
        public static void FlipLayoutAxes(RectTransform rect, bool keepPositioning, bool recursive)
        {
            if (rect == null) return;
            if (recursive)
                for (int i = 0; i < rect.childCount; i++)
                    if (rect.GetChild(i) is RectTransform child) FlipLayoutAxes(child, false, true);
            rect.pivot = Swap(rect.pivot);
            rect.sizeDelta = Swap(rect.sizeDelta);
            if (keepPositioning) return;
            rect.anchoredPosition = Swap(rect.anchoredPosition);
            rect.anchorMin = Swap(rect.anchorMin);
            rect.anchorMax = Swap(rect.anchorMax);
        }
        static Vector2 Swap(Vector2 v) => new Vector2(v.y, v.x);

        /// <summary>Mirrors anchors, pivot and position of the rect on one axis (and of its children's when asked).</summary>
        public static void FlipLayoutOnAxis(RectTransform rect, int axis, bool keepPositioning, bool recursive)
        {
            if (rect == null) return;
            if (recursive)
                for (int i = 0; i < rect.childCount; i++)
                    if (rect.GetChild(i) is RectTransform child) FlipLayoutOnAxis(child, axis, false, true);
            var pivot = rect.pivot; pivot[axis] = 1f - pivot[axis]; rect.pivot = pivot;
            if (keepPositioning) return;
            var pos = rect.anchoredPosition; pos[axis] = -pos[axis]; rect.anchoredPosition = pos;
            var min = rect.anchorMin; var max = rect.anchorMax;
            var t = min[axis]; min[axis] = 1f - max[axis]; max[axis] = 1f - t;
            rect.anchorMin = min; rect.anchorMax = max;
        }
    }
}

namespace UnityEngine
{
    /// <summary>Padding of a layout group, in pixels.</summary>
    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }
}

namespace UnityEngine
{
    public static partial class RectTransformUtility
    {
        /// <summary>Screen position of a world point: with no camera (an overlay canvas) world units are pixels.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);

        /// <summary>The screen point in the rect's local space, on the rect's plane as seen by the camera.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            var world = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, cam.WorldToScreenPoint(rect.position).z));
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);
    }
}
