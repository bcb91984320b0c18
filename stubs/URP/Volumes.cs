// Stand-in for the Universal Render Pipeline's post-processing: volumes with a weight and a shared profile
// holding components such as Bloom, whose parameters keep their values (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        [Range(0f, 1f)] public float weight = 1f;
        public VolumeProfile sharedProfile;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components)
                if (c is T match) { component = match; return true; }
            component = null;
            return false;
        }
    }

    public class VolumeComponent : ScriptableObject { }

    [Serializable]
    public class VolumeParameter<T>
    {
        public T value;
        public VolumeParameter(T value) { this.value = value; }
    }

    [Serializable]
    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value) : base(value) { }
        /// <summary>Sets the value part way, by <paramref name="t"/>, from <paramref name="from"/> to <paramref name="to"/>.</summary>
        public void Interp(Color from, Color to, float t) => value = Color.LerpUnclamped(from, to, t);
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Bloom : VolumeComponent
    {
        public VolumeParameter<float> intensity = new VolumeParameter<float>(0f);
        public ColorParameter tint = new ColorParameter(Color.white);
    }
}
