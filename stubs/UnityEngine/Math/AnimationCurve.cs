// Stand-in for Unity's UnityEngine.AnimationCurve (engine not available): keys evaluated by linear interpolation,
// clamped to the first and last key.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = (Keyframe[])keys.Clone();
            Array.Sort(this.keys, (p, q) => p.time.CompareTo(q.time));
        }

        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    Keyframe p = keys[i - 1], q = keys[i];
                    float span = q.time - p.time;
                    // Unity interpolates with key tangents (cubic Hermite); here the value always
                    // follows a straight line between neighbouring keys.
                    return span <= 0f ? q.value : p.value + (q.value - p.value) * (time - p.time) / span;
                }
            }
            return keys[keys.Length - 1].value;
        }
    }
}
