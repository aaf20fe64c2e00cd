// Stand-in for Unity's Animator and Animation (no animation engine): they keep their parameters, speed and the state last played.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Bool, Trigger }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }

    public struct AnimatorClipInfo { }

    public class Animator : Behaviour
    {
        Dictionary<string, AnimatorControllerParameterType> types = new Dictionary<string, AnimatorControllerParameterType>();
        Dictionary<string, bool> values = new Dictionary<string, bool>();
        string state;

        public float speed { get; set; } = 1f;
        public AnimatorControllerParameter[] parameters =>
            types.Select(p => new AnimatorControllerParameter { name = p.Key, type = p.Value }).ToArray();

        void Set(string name, AnimatorControllerParameterType type, bool value) { types[name] = type; values[name] = value; }
        public void SetBool(string name, bool value) => Set(name, AnimatorControllerParameterType.Bool, value);
        public bool GetBool(string name) => values.TryGetValue(name, out var v) && v;
        public void SetTrigger(string name) => Set(name, AnimatorControllerParameterType.Trigger, true);
        public void ResetTrigger(string name) => Set(name, AnimatorControllerParameterType.Trigger, false);

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer, float normalizedTime) { state = stateName; Plays++; }
        // Host view: the state last played and how many plays so far (the host fires that clip's animation events).
        public string CurrentState => state;
        public int Plays { get; private set; }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) =>
            state == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo() };
    }

    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }
        public bool Play() { isPlaying = true; return true; }
    }
}
