// Stand-in for the Spine runtime: skeleton data (bones, slots, skins, events, animations), made in code by host/ and tests.
using System.Collections.Generic;

namespace Spine
{
    public class SkeletonData
    {
        public string Name { get; set; }
        public List<BoneData> Bones { get; } = new List<BoneData>();
        public List<SlotData> Slots { get; } = new List<SlotData>();
        public List<Skin> Skins { get; } = new List<Skin>();
        public Skin DefaultSkin { get; set; }
        public List<EventData> Events { get; } = new List<EventData>();
        public List<Animation> Animations { get; } = new List<Animation>();

        /// <summary>Builder: adds a bone under <paramref name="parent"/> (null for the root).</summary>
        public BoneData AddBone(string name, string parent = null)
        {
            var b = new BoneData(Bones.Count, name, parent == null ? null : FindBone(parent));
            Bones.Add(b);
            return b;
        }
        /// <summary>Builder: adds a slot on a bone, showing <paramref name="attachmentName"/> in the setup pose.</summary>
        public SlotData AddSlot(string name, string bone, string attachmentName = null)
        {
            var s = new SlotData(Slots.Count, name, FindBone(bone)) { AttachmentName = attachmentName };
            Slots.Add(s);
            return s;
        }

        /// <summary>
        /// A null name is not rejected here; the runtime's Find methods throw ArgumentNullException
        /// for it.
        /// </summary>
        public BoneData FindBone(string boneName) => Bones.Find(b => b.Name == boneName);
        public SlotData FindSlot(string slotName) => Slots.Find(s => s.Name == slotName);
        public int FindSlotIndex(string slotName) => Slots.FindIndex(s => s.Name == slotName);
        public Skin FindSkin(string skinName) => Skins.Find(s => s.Name == skinName);
        public EventData FindEvent(string eventDataName) => Events.Find(e => e.Name == eventDataName);
        public Animation FindAnimation(string animationName) => Animations.Find(a => a.Name == animationName);
    }

    public class BoneData
    {
        public BoneData(int index, string name, BoneData parent) { Index = index; Name = name; Parent = parent; }
        public int Index { get; }
        public string Name { get; }
        public BoneData Parent { get; }
        public float X, Y, Rotation, ScaleX = 1f;
    }

    public class SlotData
    {
        public SlotData(int index, string name, BoneData boneData) { Index = index; Name = name; BoneData = boneData; }
        public int Index { get; }
        public string Name { get; }
        public BoneData BoneData { get; }
        public string AttachmentName { get; set; }
    }

    public class EventData
    {
        public EventData(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>
    /// Carries only a time and its data; the runtime's Event also holds int, float and string
    /// values.
    /// </summary>
    public class Event
    {
        public Event(float time, EventData data) { Time = time; Data = data; }
        public EventData Data { get; }
        public float Time { get; }
    }
}
