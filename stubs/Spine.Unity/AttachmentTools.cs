// Stand-in for spine-unity's AttachmentTools: skin helpers (own copy, merge, find by slot name); no textures are packed.
namespace Spine.Unity.AttachmentTools
{
    public static class SkinUtilities
    {
        /// <summary>Gives the skeleton its own copy of its skin (merged with the default skin when asked), so changes stay with this skeleton.</summary>
        public static void UnshareSkin(this Skeleton skeleton, bool includeDefaultSkin, bool unshareAttachments, AnimationState state = null)
        {
            var newSkin = new Skin((skeleton.Skin ?? skeleton.Data.DefaultSkin)?.Name + " clone");
            if (includeDefaultSkin && skeleton.Data.DefaultSkin != null) newSkin.AddSkin(skeleton.Data.DefaultSkin);
            if (skeleton.Skin != null) newSkin.AddSkin(skeleton.Skin);
            if (unshareAttachments)
                foreach (var e in newSkin.Attachments)
                    newSkin.SetAttachment(e.Key.SlotIndex, e.Key.Name, e.Value == null ? null : new Attachment(e.Value.Name) { region = e.Value.region });
            skeleton.SetSkin(newSkin);
            skeleton.SetSlotsToSetupPose();
        }

        public static void AddAttachments(this Skin skin, Skin otherSkin) => skin.AddAttachments(otherSkin);

        public static Attachment GetAttachment(this Skin skin, string slotName, string keyName, Skeleton skeleton) => skin.GetAttachment(slotName, keyName, skeleton);
    }
}
