// Stand-in for Unity UI: the layout components. Groups place their children's rects, fitters size a rect to what its content prefers,
// and the rebuild runs with the canvas update (or at once through LayoutRebuilder).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] bool m_IgnoreLayout;
        [SerializeField] float m_PreferredWidth = -1;
        [SerializeField] float m_PreferredHeight = -1;

        public bool ignoreLayout { get => m_IgnoreLayout; set { m_IgnoreLayout = value; LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform); } }
        public float preferredWidth { get => m_PreferredWidth; set { m_PreferredWidth = value; LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform); } }
        public float preferredHeight { get => m_PreferredHeight; set { m_PreferredHeight = value; LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform); } }
    }

    [RequireComponent(typeof(RectTransform)), DisallowMultipleComponent]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        readonly List<RectTransform> m_RectChildren = new List<RectTransform>();

        public RectOffset padding { get => m_Padding; set { m_Padding = value; SetDirty(); } }
        protected RectTransform rectTransform => transform as RectTransform;
        protected List<RectTransform> rectChildren => m_RectChildren;

        /// <summary>Collects the active children that take part in layout.</summary>
        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            for (int i = 0; i < rectTransform.childCount; i++)
            {
                var child = rectTransform.GetChild(i) as RectTransform;
                if (child == null || !child.gameObject.activeInHierarchy) continue;
                var el = child.GetComponent<LayoutElement>();
                if (el != null && el.isActiveAndEnabled && el.ignoreLayout) continue;
                m_RectChildren.Add(child);
            }
        }
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        /// <summary>The size the group wants on an axis: its padding and the children it lays out.</summary>
        internal virtual float Preferred(int axis) => (axis == 0 ? padding.horizontal : padding.vertical) + (m_RectChildren.Count == 0 ? 0 : m_RectChildren.Max(c => LayoutRebuilder.Preferred(c, axis)));

        /// <summary>Places a child from the group's top left corner, <paramref name="pos"/> in along the axis, <paramref name="size"/> long.</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null) return;
            rect.anchorMin = new Vector2(0, 1);
            rect.anchorMax = new Vector2(0, 1);
            var sizeDelta = rect.sizeDelta; sizeDelta[axis] = size; rect.sizeDelta = sizeDelta;
            var p = rect.anchoredPosition;
            p[axis] = axis == 0 ? pos + size * rect.pivot[axis] : -pos - size * (1f - rect.pivot[axis]);
            rect.anchoredPosition = p;
        }

        protected override void OnEnable() => SetDirty();
        protected override void OnDisable() => SetDirty();
        protected void SetDirty() => LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
    }

    /// <summary>Lays the children out in a row from the left, each as wide as it prefers, at the top.</summary>
    public class HorizontalLayoutGroup : LayoutGroup
    {
        [SerializeField] float m_Spacing;

        internal override float Preferred(int axis) => axis == 1 ? base.Preferred(1)
            : padding.horizontal + rectChildren.Sum(c => LayoutRebuilder.Preferred(c, 0)) + m_Spacing * System.Math.Max(0, rectChildren.Count - 1);

        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal()
        {
            float x = padding.left;
            foreach (var c in rectChildren)
            {
                var w = LayoutRebuilder.Preferred(c, 0);
                SetChildAlongAxis(c, 0, x, w);
                x += w + m_Spacing;
            }
        }
        public override void SetLayoutVertical()
        {
            foreach (var c in rectChildren) SetChildAlongAxis(c, 1, padding.top, LayoutRebuilder.Preferred(c, 1));
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }
        [SerializeField] FitMode m_HorizontalFit;
        [SerializeField] FitMode m_VerticalFit;

        public void SetLayoutHorizontal() => Fit(0, m_HorizontalFit);
        public void SetLayoutVertical() => Fit(1, m_VerticalFit);

        void Fit(int axis, FitMode mode)
        {
            if (mode == FitMode.Unconstrained) return;
            var rt = (RectTransform)transform;
            var size = rt.sizeDelta;
            // Unity sizes a MinSize fit to the rect's minimum size and only a PreferredSize fit to
            // the preferred size; here both modes take the preferred size.
            size[axis] = LayoutRebuilder.Preferred(rt, axis);
            rt.sizeDelta = size;
        }
    }

    /// <summary>Sizes its rect to an aspect ratio: one side follows the other.</summary>
    [RequireComponent(typeof(RectTransform)), DisallowMultipleComponent]
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None = 0, WidthControlsHeight = 1, HeightControlsWidth = 2 }

        [SerializeField] AspectMode m_AspectMode;
        [SerializeField] float m_AspectRatio = 1;

        public AspectMode aspectMode { get => m_AspectMode; set { m_AspectMode = value; Fit(); } }
        public float aspectRatio { get => m_AspectRatio; set { m_AspectRatio = value; Fit(); } }

        /// <summary>
        /// Unity also refits whenever the rect's dimensions change; this stub refits only on enable
        /// and when the mode or ratio is set.
        /// </summary>
        protected override void OnEnable() => Fit();

        void Fit()
        {
            if (!IsActive()) return;
            var rt = (RectTransform)transform;
            var size = rt.rect.size;
            switch (m_AspectMode)
            {
                case AspectMode.WidthControlsHeight: rt.sizeDelta = new Vector2(rt.sizeDelta.x, rt.sizeDelta.y + size.x / m_AspectRatio - size.y); break;
                case AspectMode.HeightControlsWidth: rt.sizeDelta = new Vector2(rt.sizeDelta.x + size.y * m_AspectRatio - size.x, rt.sizeDelta.y); break;
            }
        }
    }

    /// <summary>Runs layout over a rect's subtree: children's layout input first, then the groups and fitters place and size, top down.</summary>
    public class LayoutRebuilder : ICanvasElement
    {
        readonly RectTransform root;
        LayoutRebuilder(RectTransform root) { this.root = root; }
        static readonly List<RectTransform> pending = new List<RectTransform>();

        public Transform transform => root;
        public void Rebuild(CanvasUpdate executing) { if (executing == CanvasUpdate.Layout) ForceRebuildLayoutImmediate(root); }
        public void LayoutComplete() => pending.Remove(root);
        public void GraphicUpdateComplete() { }
        public bool IsDestroyed() => root == null;

        internal static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null) return;
            var top = rect;
            // Any LayoutGroup component counts here, even a disabled one, whereas Unity climbs
            // only through active, enabled groups. Unity also queues nothing when the rect
            // controls no layout itself and no such group holds it.
            for (var t = rect.parent as RectTransform; t != null && t.GetComponent<LayoutGroup>() != null; t = t.parent as RectTransform) top = t;
            if (pending.Contains(top)) return;
            pending.Add(top);
            CanvasUpdateRegistry.RegisterCanvasElementForLayoutRebuild(new LayoutRebuilder(top));
        }

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            // Unity runs the horizontal input and placement over the whole tree before it
            // calculates the vertical input, so heights can follow new widths. Here both inputs
            // are calculated before anything is placed.
            Calculate(layoutRoot);
            Place(layoutRoot);
        }

        static void Calculate(RectTransform rt)
        {
            for (int i = 0; i < rt.childCount; i++) if (rt.GetChild(i) is RectTransform c && c.gameObject.activeInHierarchy) Calculate(c);
            foreach (var g in rt.GetComponents<LayoutGroup>().Where(g => g.isActiveAndEnabled)) { g.CalculateLayoutInputHorizontal(); g.CalculateLayoutInputVertical(); }
        }

        static void Place(RectTransform rt)
        {
            foreach (var f in rt.GetComponents<ContentSizeFitter>().Where(f => f.isActiveAndEnabled)) { f.SetLayoutHorizontal(); f.SetLayoutVertical(); }
            foreach (var g in rt.GetComponents<LayoutGroup>().Where(g => g.isActiveAndEnabled)) { g.SetLayoutHorizontal(); g.SetLayoutVertical(); }
            for (int i = 0; i < rt.childCount; i++) if (rt.GetChild(i) is RectTransform c && c.gameObject.activeInHierarchy) Place(c);
        }

        /// <summary>The size a rect prefers on an axis: its LayoutElement's, else its layout group's, else its present size.</summary>
        internal static float Preferred(RectTransform rt, int axis)
        {
            var el = rt.GetComponent<LayoutElement>();
            var value = el != null && el.isActiveAndEnabled ? (axis == 0 ? el.preferredWidth : el.preferredHeight) : -1;
            if (value >= 0) return value;
            var g = rt.GetComponent<LayoutGroup>();
            if (g != null && g.isActiveAndEnabled) return g.Preferred(axis);
            // Unity gives 0 when no layout element on the rect states a size, rather than the
            // rect's present size.
            return rt.rect.size[axis];
        }
    }
}
