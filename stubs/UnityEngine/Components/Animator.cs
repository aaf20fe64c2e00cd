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

    public struct AnimatorStateInfo
    {
        public float length;
    }

    public class Animator : Behaviour
    {
        Dictionary<string, AnimatorControllerParameterType> types = new Dictionary<string, AnimatorControllerParameterType>();
        Dictionary<string, bool> values = new Dictionary<string, bool>();
        string state;

        public float speed { get; set; } = 1f;
        public AnimatorControllerParameter[] parameters =>
            types.Select(p => new AnimatorControllerParameter { name = p.Key, type = p.Value }).ToArray();

        /// <summary>
        /// Setting an unknown name adds that parameter here; Unity only warns that it does not
        /// exist.
        /// </summary>
        void Set(string name, AnimatorControllerParameterType type, bool value) { types[name] = type; values[name] = value; }
        public void SetBool(string name, bool value) => Set(name, AnimatorControllerParameterType.Bool, value);
        public bool GetBool(string name) => values.TryGetValue(name, out var v) && v;
        public void SetTrigger(string name) => Set(name, AnimatorControllerParameterType.Trigger, true);
        public void ResetTrigger(string name) => Set(name, AnimatorControllerParameterType.Trigger, false);

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        /// <summary>
        /// Layer and normalizedTime are ignored here, unlike Unity.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) { state = stateName; Plays++; }
        // Host view: the state last played and how many plays so far (the host fires that clip's animation events).
        public string CurrentState => state;
        public int Plays { get; private set; }

        // Host view: the length of each state's clip, as the controller holds it (a state without one lasts no time).
        public readonly Dictionary<string, float> ClipLengths = new Dictionary<string, float>();

        // Play enters its state at once, so an update has nothing left to apply.
        public void Update(float deltaTime) { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { length = state != null && ClipLengths.TryGetValue(state, out float length) ? length : 0f };
    }

    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }
        public bool Play() { isPlaying = true; return true; }
    }
}
