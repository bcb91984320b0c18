using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class UIInverseMask : Image
    {
        private Material m_BaseMaterial;
        private Material m_InverseMaterial;

        /// <inheritdoc/>
        public override Material materialForRendering
        {
            get
            {
                // Copies the base material, so the stencil change does not alter the shared base
                // material; the copy is made again only when the base material changes.
                var baseMaterial = base.materialForRendering;
                if (m_InverseMaterial == null || m_BaseMaterial != baseMaterial)
                {
                    m_BaseMaterial = baseMaterial;
                    m_InverseMaterial = new Material(baseMaterial);
                    // 6 == NotEqual
                    m_InverseMaterial.SetInt("_StencilComp", 6);
                }
                return m_InverseMaterial;
            }
        }
    }
}
