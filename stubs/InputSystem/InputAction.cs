// Stand-in for the Input System's InputAction/InputActionMap/InputActionAsset: named actions whose callbacks the host raises (Trigger/Release) and whose value it sets (SetValue);
// the asset written to and read back from JSON; interactive rebinding, completed by the control the host presses; InputControlPath display names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Started, Performed, Canceled }

    /// <summary>
    /// This stub's InputBinding carries only a path and an override; Unity's also has name, groups,
    /// interactions, processors and action fields.
    /// </summary>
    public struct InputBinding
    {
        public string path;
        public string overridePath;
        public string effectivePath => string.IsNullOrEmpty(overridePath) ? path : overridePath;
    }

    public class InputAction
    {
        public struct CallbackContext
        {
            public InputAction action { get; internal set; }
            public InputActionPhase phase { get; internal set; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            public TValue ReadValue<TValue>() where TValue : struct => action.ReadValue<TValue>();
        }

        // Unity ignores a second subscription of the same callback; so do these.
        private readonly List<Action<CallbackContext>> startedCallbacks = new List<Action<CallbackContext>>();
        private readonly List<Action<CallbackContext>> performedCallbacks = new List<Action<CallbackContext>>();
        private readonly List<Action<CallbackContext>> canceledCallbacks = new List<Action<CallbackContext>>();
        private readonly List<InputBinding> bindingList = new List<InputBinding>();
        private object value;

        public InputAction(string name = null) { this.name = name; }

        public string name { get; }
        public bool enabled { get; private set; }
        public IReadOnlyList<InputBinding> bindings => bindingList;

        public event Action<CallbackContext> started { add { Add(startedCallbacks, value); } remove { startedCallbacks.Remove(value); } }
        public event Action<CallbackContext> performed { add { Add(performedCallbacks, value); } remove { performedCallbacks.Remove(value); } }
        public event Action<CallbackContext> canceled { add { Add(canceledCallbacks, value); } remove { canceledCallbacks.Remove(value); } }

        private static void Add(List<Action<CallbackContext>> list, Action<CallbackContext> callback)
        {
            if (callback != null && !list.Contains(callback)) list.Add(callback);
        }

        /// <summary>
        /// Only a flag here; Unity's Enable also resolves bindings and starts watching their
        /// controls.
        /// </summary>
        public void Enable() => enabled = true;

        public void Disable() => enabled = false;

        // A disabled action reads as its type's default, as in Unity.
        public TValue ReadValue<TValue>() where TValue : struct => enabled && value is TValue v ? v : default;

        public void AddBinding(string path) => bindingList.Add(new InputBinding { path = path });

        public void ApplyBindingOverride(int bindingIndex, string path)
        {
            InputBinding b = bindingList[bindingIndex];
            b.overridePath = path;
            bindingList[bindingIndex] = b;
        }

        public void RemoveAllBindingOverrides()
        {
            for (int i = 0; i < bindingList.Count; i++) ApplyBindingOverride(i, null);
        }

        // Host: the value ReadValue returns while the action is enabled.
        public void SetValue<TValue>(TValue newValue) where TValue : struct => value = newValue;

        // Host: press (started then performed); returns false when the action is disabled and nothing is raised.
        public bool Trigger()
        {
            if (!enabled) return false;
            Raise(startedCallbacks, InputActionPhase.Started);
            Raise(performedCallbacks, InputActionPhase.Performed);
            return true;
        }

        // Host: release (canceled); the value goes back to its default.
        public bool Release()
        {
            value = null;
            if (!enabled) return false;
            Raise(canceledCallbacks, InputActionPhase.Canceled);
            return true;
        }

        private void Raise(List<Action<CallbackContext>> callbacks, InputActionPhase newPhase)
        {
            var context = new CallbackContext { action = this, phase = newPhase };
            foreach (var callback in callbacks.ToArray()) callback(context);
        }
    }

    public class InputActionMap
    {
        private readonly List<InputAction> actionList = new List<InputAction>();

        public InputActionMap(string name = null) { this.name = name; }

        public string name { get; }
        public IReadOnlyList<InputAction> actions => actionList;
        public bool enabled { get; private set; }

        public InputAction AddAction(string actionName)
        {
            var action = new InputAction(actionName);
            actionList.Add(action);
            return action;
        }

        public InputAction FindAction(string actionName, bool throwIfNotFound = false)
        {
            InputAction found = actionList.FirstOrDefault(a => string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionName}' in map '{name}'");
            return found;
        }

        public void Enable() { enabled = true; foreach (var a in actionList) a.Enable(); }

        public void Disable() { enabled = false; foreach (var a in actionList) a.Disable(); }

        public void RemoveAllBindingOverrides() { foreach (var a in actionList) a.RemoveAllBindingOverrides(); }
    }

    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> maps = new List<InputActionMap>();

        public IReadOnlyList<InputActionMap> actionMaps => maps;

        public InputActionMap AddActionMap(string mapName)
        {
            var map = new InputActionMap(mapName);
            maps.Add(map);
            return map;
        }

        public InputActionMap FindActionMap(string mapName, bool throwIfNotFound = false)
        {
            InputActionMap found = maps.FirstOrDefault(m => string.Equals(m.name, mapName, StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action map '{mapName}'");
            return found;
        }

        public string ToJson() => JsonSerializer.Serialize(new
        {
            maps = maps.Select(m => new
            {
                m.name,
                actions = m.actions.Select(a => new { a.name }),
                bindings = m.actions.SelectMany(a => a.bindings.Select(b => new { action = a.name, b.path, b.overridePath }))
            })
        }, new JsonSerializerOptions { WriteIndented = true });

        // Replaces the maps with those of a JSON that ToJson wrote, their binding overrides included.
        public void LoadFromJson(string json)
        {
            maps.Clear();
            foreach (JsonElement m in JsonDocument.Parse(json).RootElement.GetProperty("maps").EnumerateArray())
            {
                InputActionMap map = AddActionMap(m.GetProperty("name").GetString());
                foreach (JsonElement a in m.GetProperty("actions").EnumerateArray()) map.AddAction(a.GetProperty("name").GetString());
                foreach (JsonElement b in m.GetProperty("bindings").EnumerateArray())
                {
                    InputAction action = map.FindAction(b.GetProperty("action").GetString());
                    action.AddBinding(b.GetProperty("path").GetString());
                    action.ApplyBindingOverride(action.bindings.Count - 1, b.GetProperty("overridePath").GetString());
                }
            }
        }
    }

    public static class InputActionRebindingExtensions
    {
        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1) =>
            new RebindingOperation { action = action, bindingIndex = bindingIndex < 0 ? 0 : bindingIndex };

        public class RebindingOperation : IDisposable
        {
            internal InputAction action;
            internal int bindingIndex;
            private string cancelPath;
            private Action<RebindingOperation> onComplete;
            private Action<RebindingOperation> onCancel;

            // Host: the operation waiting for the next control, as Unity's listens for the next input.
            public static RebindingOperation inProgress { get; private set; }

            public bool completed { get; private set; }
            public bool canceled { get; private set; }

            public RebindingOperation WithCancelingThrough(string binding) { cancelPath = binding; return this; }
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { onComplete = callback; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { onCancel = callback; return this; }
            /// <summary>
            /// This stub starts without checking action.enabled; Unity's Start throws while the
            /// action is enabled.
            /// </summary>
            public RebindingOperation Start() { inProgress = this; return this; }
            public void Dispose() { if (inProgress == this) inProgress = null; }

            // Host: the player pressed this control; the canceling control cancels, any other becomes the binding's override.
            public void Press(string controlPath)
            {
                if (inProgress == this) inProgress = null;
                if (controlPath == cancelPath)
                {
                    canceled = true;
                    onCancel?.Invoke(this);
                    return;
                }
                action.ApplyBindingOverride(bindingIndex, controlPath);
                completed = true;
                onComplete?.Invoke(this);
            }
        }
    }

    public static class InputControlPath
    {
        public enum HumanReadableStringOptions { None, OmitDevice }

        // "<Keyboard>/leftShift" -> "Left Shift [Keyboard]", or "Left Shift" with OmitDevice.
        public static string ToHumanReadableString(string path, HumanReadableStringOptions options = HumanReadableStringOptions.None)
        {
            if (string.IsNullOrEmpty(path)) return "";
            int slash = path.IndexOf('/');
            string device = slash < 0 ? "" : path.Substring(0, slash).Trim('<', '>');
            string control = path.Substring(slash + 1);
            var text = new StringBuilder();
            for (int i = 0; i < control.Length; i++)
            {
                char c = control[i];
                bool wordStart = i == 0 || control[i - 1] == '/';
                if (!wordStart && (char.IsUpper(c) || char.IsDigit(c) && !char.IsDigit(control[i - 1]))) text.Append(' ');
                text.Append(wordStart ? char.ToUpperInvariant(c) : c);
            }
            return options == HumanReadableStringOptions.OmitDevice || device == "" ? text.ToString() : $"{text} [{device}]";
        }
    }
}
