// Stand-in for the Spine runtime: a skin, a set of attachments keyed by slot index and name.
namespace Spine
{
    using Spine.Collections;

    public class Skin
    {
        public Skin(string name) { Name = name; }
        public string Name { get; }
        public OrderedDictionary<SkinEntry, Attachment> Attachments { get; } = new OrderedDictionary<SkinEntry, Attachment>();

        /// <summary>
        /// No checks here: Spine's SetAttachment throws on a null attachment or a negative slot
        /// index, while this one stores either.
        /// </summary>
        public void SetAttachment(int slotIndex, string name, Attachment attachment) => Attachments[new SkinEntry(slotIndex, name, attachment)] = attachment;
        public Attachment GetAttachment(int slotIndex, string name) => Attachments.TryGetValue(new SkinEntry(slotIndex, name, null), out var a) ? a : null;
        public void RemoveAttachment(int slotIndex, string name) => Attachments.Remove(new SkinEntry(slotIndex, name, null));
        /// <summary>
        /// Only attachments are copied here; Spine's AddSkin also adds the other skin's bones and
        /// constraints.
        /// </summary>
        public void AddSkin(Skin skin) { foreach (var e in skin.Attachments) SetAttachment(e.Key.SlotIndex, e.Key.Name, e.Value); }
        /// <summary>As AttachmentTools' SkinUtilities.AddAttachments: this skin takes the other's attachments; a null skin adds nothing.</summary>
        public void AddAttachments(Skin otherSkin) { if (otherSkin != null) AddSkin(otherSkin); }
        /// <summary>As AttachmentTools' SkinUtilities.GetAttachment: the attachment under a slot found by name.</summary>
        public Attachment GetAttachment(string slotName, string keyName, Skeleton skeleton)
        {
            int slotIndex = skeleton.FindSlotIndex(slotName);
            if (slotIndex == -1) throw new System.ArgumentException($"Slot '{slotName}' not found in skeleton.", nameof(slotName));
            return GetAttachment(slotIndex, keyName);
        }
        public void Clear() => Attachments.Clear();

        /// <summary>Slots showing an attachment of <paramref name="oldSkin"/> take this skin's attachment of the same name.</summary>
        internal void AttachAll(Skeleton skeleton, Skin oldSkin)
        {
            foreach (var e in oldSkin.Attachments)
            {
                var slot = skeleton.Slots[e.Key.SlotIndex];
                if (slot.Attachment == e.Value)
                {
                    var a = GetAttachment(e.Key.SlotIndex, e.Key.Name);
                    if (a != null) slot.Attachment = a;
                }
            }
        }

        public override string ToString() => Name;

        public struct SkinEntry : System.IEquatable<SkinEntry>
        {
            public SkinEntry(int slotIndex, string name, Attachment attachment) { SlotIndex = slotIndex; Name = name; Attachment = attachment; }
            public int SlotIndex { get; }
            public string Name { get; }
            public Attachment Attachment { get; }
            public bool Equals(SkinEntry other) => SlotIndex == other.SlotIndex && Name == other.Name;
            public override bool Equals(object obj) => obj is SkinEntry e && Equals(e);
            public override int GetHashCode() => SlotIndex * 37 + (Name?.GetHashCode() ?? 0);
        }
    }
}

namespace Spine.Collections
{
    using System.Collections.Generic;

    /// <summary>A dictionary that keeps insertion order; enumerating walks a copy, so entries may be removed meanwhile.</summary>
    public class OrderedDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        readonly Dictionary<TKey, TValue> map = new Dictionary<TKey, TValue>();
        readonly List<TKey> order = new List<TKey>();

        public int Count => map.Count;
        public TValue this[TKey key]
        {
            get => map[key];
            set { if (!map.ContainsKey(key)) order.Add(key); else order[order.IndexOf(key)] = key; map[key] = value; }
        }
        public bool TryGetValue(TKey key, out TValue value) => map.TryGetValue(key, out value);
        public bool Remove(TKey key) { if (!map.Remove(key)) return false; order.Remove(key); return true; }
        public void Clear() { map.Clear(); order.Clear(); }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            foreach (var k in order.ToArray()) yield return new KeyValuePair<TKey, TValue>(k, map.TryGetValue(k, out var v) ? v : default);
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
