// Stand-in for spine-unity's AttachmentTools: skin helpers (copy, merge, find by slot name) and region swaps; no textures are packed.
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

        public static void AddAttachments(this Skin skin, Skin otherSkin)
        {
            if (otherSkin == null) return;
            skin.AddSkin(otherSkin);
        }

        public static Attachment GetAttachment(this Skin skin, string slotName, string keyName, Skeleton skeleton)
        {
            int slotIndex = skeleton.FindSlotIndex(slotName);
            if (slotIndex == -1) throw new System.ArgumentException($"Slot '{slotName}' not found in skeleton.", nameof(slotName));
            return skin.GetAttachment(slotIndex, keyName);
        }
    }

    public static class AttachmentRegionExtensions
    {
        /// <summary>Makes the attachment show <paramref name="region"/>.</summary>
        public static void SetRegion(this Attachment attachment, AtlasRegion region, bool updateOffset = true)
        {
            if (attachment != null) attachment.region = region;
        }
    }
}
