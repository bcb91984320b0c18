/*
 * Forces an immediate layout pass on a UI subtree. Canvases are updated first, then each transform
 * is visited children-first, so layout groups and content size fitters on a parent work from
 * children that are already resized.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public static class LayoutHelper
    {
        public static void UpdateLayout(this Transform transform)
        {
            Canvas.ForceUpdateCanvases();
            UpdateLayout_Internal(transform);
        }

        private static void UpdateLayout_Internal(Transform transform)
        {
            if (transform == null || transform.Equals(null))
            {
                return;
            }

            // Recursing before handling this transform makes the walk post-order: leaves first,
            // the starting transform last.
            for (int i = 0; i < transform.childCount; i++)
            {
                UpdateLayout_Internal(transform.GetChild(i));
            }

            var layout = transform.GetComponents<LayoutGroup>();
            foreach (var group in layout)
            {
                group.CalculateLayoutInputHorizontal();
                group.CalculateLayoutInputVertical();
            }

            var fits = transform.GetComponents<ContentSizeFitter>();
            foreach (var fit in fits)
            {
                fit.SetLayoutHorizontal();
                fit.SetLayoutVertical();
            }
        }
    }
}
