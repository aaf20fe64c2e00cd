// Stand-in for Unity's SRP volume framework (no rendering): Volume, VolumeProfile, VolumeComponent and parameters keep their values.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    [System.Serializable]
    public class VolumeParameter<T>
    {
        protected T m_Value;
        public bool overrideState { get; set; }
        public virtual T value { get => m_Value; set => m_Value = value; }
        public void Override(T x) { overrideState = true; value = x; }
    }

    [System.Serializable]
    public class ClampedFloatParameter : VolumeParameter<float>
    {
        public readonly float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false)
        {
            this.min = min; this.max = max; this.overrideState = overrideState; this.value = value;
        }
        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }

    public class VolumeComponent : ScriptableObject { }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            // Subclasses of T match too; Unity's TryGet takes only components of exactly type T
            // and leaves subclasses to TryGetSubclassOf.
            foreach (var c in components) if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }
    }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile { get; set; }
    }

    public class DebugManager
    {
        public static DebugManager instance { get; } = new DebugManager();
        public bool enableRuntimeUI { get; set; } = true;
    }
}
