// Stand-in for the Unity engine: post-processing Volume, VolumeProfile, VolumeComponent and URP's Bloom.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Keeps profile components in a list, and TryGet returns the first one that is a T; this Bloom
    /// has no settings, unlike URP's.
    /// </summary>
    public class VolumeComponent : Object
    {
        public bool active = true;
    }

    public sealed class VolumeProfile : Object
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent candidate in components)
            {
                if (candidate is T typed)
                {
                    component = typed;
                    return true;
                }
            }
            component = null;
            return false;
        }
    }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class Bloom : VolumeComponent
    {
    }
}
