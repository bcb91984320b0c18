// Stand-in for spine-unity: the components that hold a skeleton and its animation state. SkeletonAnimation moves its
// AnimationState on every engine frame (its Update); nothing is drawn.
using System;
using UnityEngine;

namespace Spine.Unity
{
    public delegate void UpdateBonesDelegate(ISkeletonAnimation animated);

    public interface ISkeletonAnimation
    {
        Skeleton Skeleton { get; }
    }

    /// <summary>Holds the skeleton data a SkeletonRenderer builds from. Made in code: <see cref="CreateRuntimeInstance(SkeletonData)"/>.</summary>
    public class SkeletonDataAsset : ScriptableObject
    {
        SkeletonData skeletonData;
        AnimationStateData stateData;

        public static SkeletonDataAsset CreateRuntimeInstance(SkeletonData data)
        {
            var asset = CreateInstance<SkeletonDataAsset>();
            asset.skeletonData = data;
            return asset;
        }

        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (skeletonData == null && !quiet) Debug.LogError($"SkeletonDataAsset '{name}' has no skeleton data.", this);
            return skeletonData;
        }

        public AnimationStateData GetAnimationStateData()
        {
            var data = GetSkeletonData(false);
            return data == null ? null : stateData ??= new AnimationStateData(data);
        }
    }

    public partial class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        [NonSerialized] public bool valid;
        [NonSerialized] public Skeleton skeleton;

        public Skeleton Skeleton { get { Initialize(false); return skeleton; } }

        public virtual void Awake() => Initialize(false);

        /// <summary>Builds the skeleton from the data asset (again when <paramref name="overwrite"/>), with the initial skin in its setup pose.</summary>
        public virtual void Initialize(bool overwrite)
        {
            if (valid && !overwrite) return;
            valid = false;
            skeleton = null;
            var data = skeletonDataAsset == null ? null : skeletonDataAsset.GetSkeletonData(false);
            if (data == null) return;
            valid = true;
            skeleton = new Skeleton(data);
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default") skeleton.SetSkin(initialSkinName);
            skeleton.SetToSetupPose();
        }
    }

    public class SkeletonAnimation : SkeletonRenderer, ISkeletonAnimation
    {
        [NonSerialized] public AnimationState state;
        public float timeScale = 1f;
        public bool loop;
        [SerializeField] string _animationName;

        public event UpdateBonesDelegate UpdateComplete;
        /// <summary>Raised when Initialize builds a new AnimationState.</summary>
        public event Action StateChanged;

        public AnimationState AnimationState { get { Initialize(false); return state; } }

        /// <summary>The animation on track 0; setting it plays that animation (looping by <see cref="loop"/>), or clears the track when empty.</summary>
        public string AnimationName
        {
            get
            {
                if (!valid) return _animationName;
                return state.GetCurrent(0)?.Animation?.Name;
            }
            set
            {
                _animationName = value;
                if (!valid) return;
                if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
                else if (AnimationName != value) state.SetAnimation(0, value, loop);
            }
        }

        public override void Initialize(bool overwrite)
        {
            if (valid && !overwrite) return;
            base.Initialize(overwrite);
            state = null;
            if (!valid) return;
            state = new AnimationState(skeletonDataAsset.GetAnimationStateData());
            if (!string.IsNullOrEmpty(_animationName))
            {
                state.SetAnimation(0, _animationName, loop);
                Update(0);
            }
            StateChanged?.Invoke();
        }

        void Update()
        {
            Update(Time.deltaTime);
        }

        /// <summary>Moves the animation state on by <paramref name="deltaTime"/> (times <see cref="timeScale"/>) and raises the update callbacks.</summary>
        public virtual void Update(float deltaTime)
        {
            if (!valid || state == null) return;
            deltaTime *= timeScale;
            state.Update(deltaTime);
            state.Apply(skeleton);
            skeleton.UpdateWorldTransform();
            UpdateComplete?.Invoke(this);
        }
    }

    /// <summary>Keeps its transform on a bone of a SkeletonRenderer, after each frame's animation.</summary>
    public class BoneFollower : MonoBehaviour
    {
        public SkeletonRenderer skeletonRenderer;
        public string boneName;
        [NonSerialized] public Bone bone;
        [NonSerialized] public bool valid;

        public bool SetBone(string name)
        {
            bone = null;
            boneName = name;
            if (skeletonRenderer == null || skeletonRenderer.Skeleton == null) return false;
            bone = skeletonRenderer.Skeleton.FindBone(name);
            return bone != null;
        }

        public void Initialize()
        {
            bone = null;
            valid = skeletonRenderer != null && skeletonRenderer.Skeleton != null;
            if (valid && !string.IsNullOrEmpty(boneName)) SetBone(boneName);
            LateUpdate();
        }

        void LateUpdate()
        {
            if (!valid || bone == null) return;
            transform.position = bone.GetWorldPosition(skeletonRenderer.transform);
        }
    }

    public static class SkeletonExtensions
    {
        public static Vector3 GetWorldPosition(this Bone bone, Transform spineGameObjectTransform)
            => spineGameObjectTransform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY));

        /// <summary>The bone's rotation down the hierarchy, about z.</summary>
        public static Quaternion GetQuaternion(this Bone bone)
        {
            float rotation = 0f;
            for (var b = bone; b != null; b = b.Parent) rotation += b.Rotation;
            return Quaternion.Euler(0f, 0f, rotation);
        }

        public static void SetSlotAttachmentToSetupPose(this Skeleton skeleton, int slotIndex)
        {
            var slot = skeleton.Slots[slotIndex];
            slot.Attachment = skeleton.GetAttachment(slotIndex, slot.Data.AttachmentName);
        }

        public static Color GetColor(this Skeleton s) => new Color(s.R, s.G, s.B, s.A);
        public static void SetColor(this Skeleton skeleton, Color color) { skeleton.R = color.r; skeleton.G = color.g; skeleton.B = color.b; skeleton.A = color.a; }
    }
}

namespace Spine.Unity.Modules
{
    public static class TimelineExtensions
    {
        /// <summary>The animation's translate timeline for the bone at <paramref name="boneIndex"/>, or null.</summary>
        public static TranslateTimeline FindTranslateTimelineForBone(this Animation a, int boneIndex)
            => a.Timelines.Find(t => t is TranslateTimeline tt && tt.BoneIndex == boneIndex) as TranslateTimeline;
    }
}
