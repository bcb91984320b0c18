// Stand-in for Unity UI: graphics (Graphic, MaskableGraphic, Image, RawImage, Text) keep their colour, sprite, text and fill, and are raycast targets for the event system; their mesh is rebuilt (empty) when dirty, as nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform)), DisallowMultipleComponent]
    public abstract partial class Graphic : UIBehaviour, ICanvasElement
    {
        /// <summary>The enabled graphics, which the event system raycasts against.</summary>
        internal static readonly List<Graphic> live = new List<Graphic>();

        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        bool m_VertsDirty;

        public virtual Color color { get => m_Color; set { if (m_Color != value) { m_Color = value; SetVerticesDirty(); } } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;

        protected override void OnEnable() { live.Add(this); SetVerticesDirty(); }
        protected override void OnDisable() { live.Remove(this); CanvasUpdateRegistry.Unregister(this); }

        public virtual void SetVerticesDirty() { m_VertsDirty = true; CanvasUpdateRegistry.RegisterGraphicForRebuild(this); }
        public virtual void SetMaterialDirty() { }

        /// <summary>Fills the mesh; nothing is drawn here, so it stays empty.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();

        public virtual void Rebuild(CanvasUpdate update)
        {
            if (update != CanvasUpdate.PreRender || !m_VertsDirty) return;
            m_VertsDirty = false;
            OnPopulateMesh(new VertexHelper());
        }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public bool IsDestroyed() => this == null;
    }

    public abstract class MaskableGraphic : Graphic { }

    public partial class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

        [SerializeField] Type m_Type;
        [SerializeField] float m_FillAmount = 1f;

        public Type type { get => m_Type; set { m_Type = value; SetVerticesDirty(); } }
        public float fillAmount { get => m_FillAmount; set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
    }

    public partial class RawImage : MaskableGraphic { }

    public partial class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get => m_Text; set { m_Text = value ?? ""; SetVerticesDirty(); } }
    }

    /// <summary>A mesh being built; as nothing is drawn it holds no vertices.</summary>
    public class VertexHelper
    {
        public void Clear() { }
    }
}

namespace UnityEngine.UI
{
    public abstract partial class Graphic
    {
        [SerializeField] protected Material m_Material;
        public virtual Material material { get => m_Material; set { m_Material = value; SetMaterialDirty(); } }
        /// <summary>The material the graphic is drawn with: its own.</summary>
        public virtual Material materialForRendering => material;
    }

    public partial class Image
    {
        [SerializeField] Sprite m_Sprite;
        Sprite m_OverrideSprite;
        public Sprite sprite { get => m_Sprite; set { m_Sprite = value; SetVerticesDirty(); } }
        /// <summary>A sprite shown instead of <see cref="sprite"/> while set.</summary>
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; set { m_OverrideSprite = value; SetVerticesDirty(); } }
    }

    public partial class RawImage
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get => m_Texture; set { m_Texture = value; SetVerticesDirty(); } }
    }
}
