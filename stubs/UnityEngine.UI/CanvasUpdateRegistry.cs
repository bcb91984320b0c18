// Stand-in for Unity UI: the rebuild queue run when the canvases are about to be drawn (once a frame, and on Canvas.ForceUpdateCanvases).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }

    internal static class CanvasUpdateRegistry
    {
        static readonly List<ICanvasElement> layoutQueue = new List<ICanvasElement>();
        static readonly List<ICanvasElement> graphicQueue = new List<ICanvasElement>();

        static CanvasUpdateRegistry() { Canvas.willRenderCanvases += PerformUpdate; }

        internal static void RegisterCanvasElementForLayoutRebuild(ICanvasElement element) { if (!layoutQueue.Contains(element)) layoutQueue.Add(element); }
        internal static void RegisterGraphicForRebuild(ICanvasElement element) { if (!graphicQueue.Contains(element)) graphicQueue.Add(element); }
        internal static void Unregister(ICanvasElement element) { layoutQueue.Remove(element); graphicQueue.Remove(element); }

        /// <summary>Layout first (parents after their children), then the graphics; each element is told when its pass is complete.</summary>
        static void PerformUpdate()
        {
            // Unity sorts its layout queue by ascending parent count, so parents rebuild before
            // their children; this stub orders by descending depth, so the deepest elements
            // rebuild first.
            var layout = layoutQueue.Where(e => !e.IsDestroyed()).OrderByDescending(e => Depth(e.transform)).ToList();
            layoutQueue.Clear();
            for (var u = CanvasUpdate.Prelayout; u <= CanvasUpdate.PostLayout; u++)
                foreach (var e in layout) e.Rebuild(u);
            foreach (var e in layout) e.LayoutComplete();

            var graphics = graphicQueue.Where(e => !e.IsDestroyed()).ToList();
            graphicQueue.Clear();
            for (var u = CanvasUpdate.PreRender; u < CanvasUpdate.MaxUpdateValue; u++)
                foreach (var e in graphics) e.Rebuild(u);
            foreach (var e in graphics) e.GraphicUpdateComplete();
        }

        static int Depth(Transform t) { int d = 0; for (; t != null; t = t.parent) d++; return d; }
    }
}
