using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// A graphics element intended to be used as a raycast target.
    /// </summary>
    public class UIRaycastTarget : Graphic
    {
        /// <inheritdoc/>
        public override void SetMaterialDirty()
        {
        }

        /// <inheritdoc/>
        public override void SetVerticesDirty()
        {
        }

        /// <inheritdoc/>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Leaves no vertices, so nothing renders while raycast hit testing still uses the
            // rect.
            vh.Clear();
        }
    }
}
