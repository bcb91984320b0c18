// Stand-in for the Unity engine: Canvas (root lookup, pixel rect, the layout/graphic rebuild before each frame is drawn) and CanvasGroup. Nothing is drawn.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform)), DisallowMultipleComponent]
    public sealed partial class Canvas : Behaviour
    {
        /// <summary>Raised when the canvases would be drawn (after LateUpdate each frame) and on ForceUpdateCanvases; the UI's update registry runs its rebuilds here.</summary>
        internal static event Action willRenderCanvases;

        static Canvas() { EngineLoop.AfterLateUpdate += ForceUpdateCanvases; }

        [SerializeField] RenderMode m_RenderMode;
        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }

        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;

        public Canvas rootCanvas => GetComponentsInParent<Canvas>(true).LastOrDefault() ?? this;

        /// <summary>The root canvas's rect in pixels: its RectTransform's size, scaled as the canvas scaler left it.</summary>
        public Rect pixelRect
        {
            get
            {
                var rt = (RectTransform)rootCanvas.transform;
                var size = Vector2.Scale(rt.rect.size, rt.localScale);
                return new Rect(0, 0, size.x, size.y);
            }
        }

        public static void ForceUpdateCanvases()
        {
            foreach (var c in FindObjectsOfType<Canvas>())
                if (c.isActiveAndEnabled && c.isRootCanvas && c.renderMode == RenderMode.ScreenSpaceOverlay) c.FitScreen();
            willRenderCanvases?.Invoke();
        }

        /// <summary>An overlay root canvas covers the screen: its rect is the screen's size, centred on it, in pixels.</summary>
        partial void FitScreen();
    }

    [DisallowMultipleComponent]
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;
        [SerializeField] bool m_IgnoreParentGroups;

        public float alpha { get => m_Alpha; set { if (m_Alpha != value) { m_Alpha = Mathf.Clamp01(value); Changed(); } } }
        public bool interactable { get => m_Interactable; set { if (m_Interactable != value) { m_Interactable = value; Changed(); } } }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set { if (m_BlocksRaycasts != value) { m_BlocksRaycasts = value; Changed(); } } }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set { if (m_IgnoreParentGroups != value) { m_IgnoreParentGroups = value; Changed(); } } }

        /// <summary>Sends OnCanvasGroupChanged to the live behaviours of this object and of those under it, as the engine does.</summary>
        void Changed()
        {
            if (gameObject == null) return;
            foreach (var t in transform.SelfAndDescendants())
                foreach (var mb in t.gameObject.GetComponents<MonoBehaviour>())
                    if (mb.isActiveAndEnabled) Lifecycle.Call(mb, "OnCanvasGroupChanged");
        }

        /// <summary>Whether the groups above an object (up to one that ignores its parents) let it be interacted with.</summary>
        internal static bool AllowsInteraction(Transform t)
        {
            for (; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.isActiveAndEnabled) continue;
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }

        /// <summary>Whether raycasts reach an object: every group above it (up to one that ignores its parents) must block raycasts.</summary>
        internal static bool AllowsRaycasts(Transform t)
        {
            for (; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.isActiveAndEnabled) continue;
                    if (!g.blocksRaycasts) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }
    }
}

namespace UnityEngine
{
    /// <summary>The UI's profiler markers; there is no profiler here, so they are dropped.</summary>
    public static class UISystemProfilerApi
    {
        public static void AddMarker(string name, Object obj) { }
    }
}

namespace UnityEngine
{
    public sealed partial class Canvas
    {
        partial void FitScreen()
        {
            var rt = (RectTransform)transform;
            var size = new Vector2(Screen.width, Screen.height);
            if (rt.sizeDelta != size) rt.sizeDelta = size;
            rt.position = new Vector3(size.x / 2f, size.y / 2f, 0);
        }

        [SerializeField] Camera m_Camera;
        public Camera worldCamera { get => m_Camera; set => m_Camera = value; }
    }
}
