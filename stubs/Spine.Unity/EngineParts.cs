// Stand-in for spine-unity: the members that need the engine's rendering types (mask interaction, sprites and materials).
using UnityEngine;

namespace Spine.Unity
{
    public partial class SkeletonRenderer
    {
        public SpriteMaskInteraction maskInteraction = SpriteMaskInteraction.None;
    }
}

namespace Spine.Unity.AttachmentTools
{
    public static class AtlasUtilities
    {
        /// <summary>An atlas region for the sprite, named as it; no texture is copied.</summary>
        public static AtlasRegion ToAtlasRegionPMAClone(this Sprite s, Material materialPropertySource)
            => new AtlasRegion { name = s.name };
    }
}
