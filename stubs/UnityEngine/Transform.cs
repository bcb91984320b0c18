// Stand-in for the Unity engine: the transform hierarchy with local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        Transform parentInternal;
        readonly List<Transform> children = new List<Transform>();
        Vector3 localPositionInternal;
        Quaternion localRotationInternal = Quaternion.identity;
        Vector3 localScaleInternal = Vector3.one;

        internal void TakeOver(Transform old)
        {
            localPositionInternal = old.localPositionInternal; localRotationInternal = old.localRotationInternal; localScaleInternal = old.localScaleInternal;
            parentInternal = old.parentInternal;
            if (parentInternal != null) parentInternal.children[parentInternal.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (var c in children) c.parentInternal = this;
        }

        public Transform parent { get => parentInternal; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        public Transform root { get { var t = this; while (t.parentInternal != null) t = t.parentInternal; return t; } }
        public bool hasChanged { get; set; }

        internal IEnumerable<Transform> SelfAndDescendants()
        {
            yield return this;
            foreach (var c in children.ToList())
                foreach (var d in c.SelfAndDescendants()) yield return d;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentInternal) return;
            var pos = position; var rot = rotation; var scale = lossyScale;
            var before = gameObject.Snapshot();
            SetParentSilently(p);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                var ps = p != null ? p.lossyScale : Vector3.one;
                localScaleInternal = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            gameObject.sceneIndex = p != null ? p.gameObject.sceneIndex : gameObject.sceneIndex;
            Lifecycle.Refresh(before);
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        internal void SetParentSilently(Transform p)
        {
            parentInternal?.children.Remove(this);
            parentInternal = p;
            p?.children.Add(this);
        }

        /// <summary>
        /// A root transform always gives 0 here, while Unity gives its place among the root objects
        /// of its scene.
        /// </summary>
        public int GetSiblingIndex() => parentInternal == null ? 0 : parentInternal.children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here, since roots are not kept in an ordered list,
            // while Unity reorders it among its scene's root objects.
            if (parentInternal == null) return;
            var list = parentInternal.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void DetachChildren() { foreach (var c in children.ToList()) c.SetParent(null); }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentInternal) if (t == p) return true; return false; }
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public Transform FindChild(string n) => Find(n);

        /// <summary>
        /// Only these local setters raise hasChanged here, so moving or reparenting a parent leaves
        /// its children's flags as they were; Unity also marks the transforms below a changed one.
        /// </summary>
        public Vector3 localPosition { get => localPositionInternal; set { localPositionInternal = value; hasChanged = true; } }
        public Quaternion localRotation { get => localRotationInternal; set { localRotationInternal = value; hasChanged = true; } }
        public Vector3 localScale { get => localScaleInternal; set { localScaleInternal = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentInternal == null ? localPositionInternal : parentInternal.TransformPoint(localPositionInternal);
            set => localPosition = parentInternal == null ? value : parentInternal.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentInternal == null ? localRotationInternal : parentInternal.rotation * localRotationInternal;
            set => localRotation = parentInternal == null ? value : Quaternion.Inverse(parentInternal.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// Multiplies the parents' scales axis by axis and ignores their rotations, so it matches
        /// Unity only while no rotated parent has a non-uniform scale. For example, a child scaled
        /// (1, 2, 1) under a parent turned 90 degrees about z gives (1, 2, 1) here, but about (2,
        /// 1, 1) in Unity.
        /// </summary>
        public Vector3 lossyScale => parentInternal == null ? localScaleInternal : Vector3.Scale(parentInternal.lossyScale, localScaleInternal);

        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }
        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v) => rotation * Vector3.Scale(lossyScale, v);
        public Vector3 InverseTransformVector(Vector3 v) { var s = lossyScale; var r = Quaternion.Inverse(rotation) * v; return new Vector3(Div(r.x, s.x), Div(r.y, s.y), Div(r.z, s.z)); }

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.World ? translation : TransformDirection(translation);
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
        public void Translate(Vector3 translation, Transform relativeTo) => position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation;
        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRotation * q; else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotation = localRotation * q; else rotation = q * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) => rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void GetPositionAndRotation(out Vector3 p, out Quaternion r) { p = position; r = rotation; }
        public void SetLocalPositionAndRotation(Vector3 p, Quaternion r) { localPosition = p; localRotation = r; }
    }
}
