// Stand-in for the Spine runtime: a skeleton's live bones, slots and skin. Nothing is drawn; attachments are only kept.
using System.Collections.Generic;

namespace Spine
{
    public class Skeleton
    {
        public Skeleton(SkeletonData data)
        {
            Data = data;
            foreach (var bd in data.Bones) Bones.Add(new Bone(bd, this, bd.Parent == null ? null : Bones[bd.Parent.Index]));
            foreach (var sd in data.Slots) Slots.Add(new Slot(sd, Bones[sd.BoneData.Index]));
            UpdateWorldTransform();
        }

        public SkeletonData Data { get; }
        public List<Bone> Bones { get; } = new List<Bone>();
        public List<Slot> Slots { get; } = new List<Slot>();
        public Skin Skin { get; set; }
        public float ScaleX { get; set; } = 1f;
        public float R { get; set; } = 1f;
        public float G { get; set; } = 1f;
        public float B { get; set; } = 1f;
        public float A { get; set; } = 1f;

        /// <summary>
        /// A null name is not rejected here; the runtime's FindBone, FindSlot and FindSlotIndex
        /// throw ArgumentNullException for it.
        /// </summary>
        public Bone FindBone(string boneName) => Bones.Find(b => b.Data.Name == boneName);
        public Slot FindSlot(string slotName) => Slots.Find(s => s.Data.Name == slotName);
        public int FindSlotIndex(string slotName) => Slots.FindIndex(s => s.Data.Name == slotName);

        public void SetSkin(string skinName)
        {
            var skin = Data.FindSkin(skinName);
            if (skin == null) throw new System.ArgumentException("Skin not found: " + skinName, nameof(skinName));
            SetSkin(skin);
        }

        /// <summary>With no skin before, slots take the new skin's setup attachments; otherwise only attachments the old skin showed are swapped.</summary>
        public void SetSkin(Skin newSkin)
        {
            if (newSkin == Skin) return;
            if (newSkin != null)
            {
                if (Skin != null) newSkin.AttachAll(this, Skin);
                else
                    foreach (var slot in Slots)
                        if (slot.Data.AttachmentName != null)
                        {
                            var a = newSkin.GetAttachment(slot.Data.Index, slot.Data.AttachmentName);
                            if (a != null) slot.Attachment = a;
                        }
            }
            Skin = newSkin;
        }

        public Attachment GetAttachment(int slotIndex, string attachmentName)
        {
            if (attachmentName == null) return null;
            return Skin?.GetAttachment(slotIndex, attachmentName) ?? Data.DefaultSkin?.GetAttachment(slotIndex, attachmentName);
        }

        public void SetToSetupPose() { SetBonesToSetupPose(); SetSlotsToSetupPose(); }
        public void SetBonesToSetupPose() { foreach (var b in Bones) b.SetToSetupPose(); }
        public void SetSlotsToSetupPose()
        {
            // Only attachments are reset; the runtime also restores slot colours and the draw
            // order, which this stub does not keep.
            foreach (var s in Slots) s.Attachment = GetAttachment(s.Data.Index, s.Data.AttachmentName);
        }

        /// <summary>The runtime rebuilds its update order here; the stand-in has none to rebuild.</summary>
        public void UpdateCache() { }

        public void UpdateWorldTransform() { foreach (var b in Bones) b.UpdateWorldTransform(); }
    }

    public class Bone
    {
        public Bone(BoneData data, Skeleton skeleton, Bone parent) { Data = data; Skeleton = skeleton; Parent = parent; SetToSetupPose(); }
        public BoneData Data { get; }
        public Skeleton Skeleton { get; }
        public Bone Parent { get; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Rotation { get; set; }
        public float ScaleX { get; set; }
        public float WorldX { get; private set; }
        public float WorldY { get; private set; }

        public void SetToSetupPose() { X = Data.X; Y = Data.Y; Rotation = Data.Rotation; ScaleX = Data.ScaleX; }

        /// <summary>Plain offsets down the hierarchy (no rotation or bone scale), in skeleton space.</summary>
        public void UpdateWorldTransform()
        {
            WorldX = (Parent?.WorldX ?? 0f) + X * Skeleton.ScaleX;
            WorldY = (Parent?.WorldY ?? 0f) + Y;
        }
    }

    public class Slot
    {
        public Slot(SlotData data, Bone bone) { Data = data; Bone = bone; }
        public SlotData Data { get; }
        public Bone Bone { get; }
        public Attachment Attachment { get; set; }
    }

    public class Attachment
    {
        public Attachment(string name) { Name = name; }
        public string Name { get; }
        /// <summary>The atlas region the attachment shows.</summary>
        internal AtlasRegion region;
        /// <summary>As AttachmentTools' SetRegion: makes the attachment show <paramref name="region"/>.</summary>
        public void SetRegion(AtlasRegion region, bool updateOffset = true) { this.region = region; }
        public override string ToString() => Name;
    }

    public class AtlasRegion
    {
        public string name;
    }
}
