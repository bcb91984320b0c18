using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class UIInverseMask : Image
    {
        /// <inheritdoc/>
        public override Material materialForRendering
        {
            get
            {
                // Creates a new material on every access so the stencil change does not alter the
                // shared base material.
                var mat = new Material(base.materialForRendering);
                // 6 == NotEqual
                mat.SetInt("_StencilComp", 6);
                return mat;
            }
        }
    }
}
