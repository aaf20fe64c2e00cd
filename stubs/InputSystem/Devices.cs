// Stand-in for the Input System's devices, controls and InputSystem/InputState statics: devices the host adds, controls that keep the value last written to them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        public InputDevice device { get; internal set; }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        private TValue value;
        public TValue ReadValue() => value;
        internal void WriteValue(TValue newValue) => value = newValue;
    }

    public class InputDevice : InputControl
    {
        internal readonly List<string> usageList = new List<string>();

        public InputDevice() { device = this; }

        public string name { get; internal set; }
        public bool added { get; internal set; }
        public IReadOnlyList<string> usages => usageList;

        /// <summary>
        /// Only Mouse overrides ReadState in this stub, so CopyState on any other device throws,
        /// while Unity's gamepads and other devices have state to copy.
        /// </summary>
        public void CopyState<TState>(out TState state) where TState : struct => state = (TState)ReadState();

        internal virtual object ReadState() => throw new InvalidOperationException($"{GetType().Name} has no state of that type");

        internal virtual void WriteState(object state) => throw new InvalidOperationException($"{GetType().Name} has no state of that type");

        protected T Control<T>() where T : InputControl, new() => new T { device = this };
    }

    /// <summary>
    /// This stub's Gamepad has only leftStick and buttonSouth, unlike Unity's, which also exposes
    /// the right stick, triggers, shoulders and other buttons.
    /// </summary>
    public class Gamepad : InputDevice
    {
        internal static readonly List<Gamepad> gamepads = new List<Gamepad>();

        public Gamepad()
        {
            leftStick = Control<StickControl>();
            buttonSouth = Control<ButtonControl>();
        }

        public static Gamepad current { get; internal set; }
        public static IReadOnlyList<Gamepad> all => gamepads;

        public StickControl leftStick { get; }
        public ButtonControl buttonSouth { get; }
        public float lowFrequencyMotorSpeed { get; private set; }
        public float highFrequencyMotorSpeed { get; private set; }

        /// <summary>
        /// Here the speeds are only stored; Unity sends them to the device as a rumble command.
        /// </summary>
        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            lowFrequencyMotorSpeed = lowFrequency;
            highFrequencyMotorSpeed = highFrequency;
        }
    }

    public class Mouse : InputDevice
    {
        public Mouse()
        {
            position = Control<Vector2Control>();
            delta = Control<Vector2Control>();
            leftButton = Control<ButtonControl>();
        }

        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public ButtonControl leftButton { get; }

        /// <summary>
        /// Only position, delta and the left button make up this stub's state; Unity's MouseState
        /// also has scroll and the other buttons.
        /// </summary>
        internal override object ReadState() => new MouseState
        {
            position = position.ReadValue(),
            delta = delta.ReadValue(),
            buttons = (ushort)(leftButton.IsPressed() ? 1 << (int)MouseButton.Left : 0)
        };

        internal override void WriteState(object state)
        {
            var s = (MouseState)state;
            position.WriteValue(s.position);
            delta.WriteValue(s.delta);
            leftButton.WriteValue((s.buttons & (1 << (int)MouseButton.Left)) != 0 ? 1f : 0f);
        }
    }

    public static class InputSystem
    {
        private static readonly List<InputDevice> deviceList = new List<InputDevice>();
        private static readonly Dictionary<string, Func<InputDevice>> layouts = new Dictionary<string, Func<InputDevice>>(StringComparer.OrdinalIgnoreCase)
        {
            ["Mouse"] = () => new Mouse(),
            ["VirtualMouse"] = () => new Mouse(),
            ["Gamepad"] = () => new Gamepad(),
        };
        private static readonly List<string> layoutOverrides = new List<string>();
        private static readonly Dictionary<string, Type> composites = new Dictionary<string, Type>();

        public static event Action onAfterUpdate;

        public static IReadOnlyList<InputDevice> devices => deviceList;
        public static IReadOnlyList<string> layoutOverridesRegistered => layoutOverrides;
        public static IReadOnlyDictionary<string, Type> bindingComposites => composites;

        public static InputDevice GetDevice(string name) =>
            deviceList.FirstOrDefault(d => string.Equals(d.name, name, StringComparison.OrdinalIgnoreCase));

        public static InputDevice AddDevice(string layout)
        {
            if (!layouts.TryGetValue(layout, out var create)) throw new ArgumentException($"Cannot find layout '{layout}'");
            return Add(create(), layout);
        }

        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice, new() =>
            (TDevice)Add(new TDevice(), name ?? typeof(TDevice).Name);

        private static InputDevice Add(InputDevice device, string name)
        {
            device.name = name;
            device.added = true;
            deviceList.Add(device);
            if (device is Gamepad pad)
            {
                Gamepad.gamepads.Add(pad);
                Gamepad.current = pad;
            }
            return device;
        }

        public static void RemoveDevice(InputDevice device)
        {
            deviceList.Remove(device);
            device.added = false;
            if (device is Gamepad pad)
            {
                Gamepad.gamepads.Remove(pad);
                if (Gamepad.current == pad) Gamepad.current = Gamepad.gamepads.LastOrDefault();
            }
        }

        public static void AddDeviceUsage(InputDevice device, string usage)
        {
            if (!device.usageList.Contains(usage)) device.usageList.Add(usage);
        }

        public static void RemoveDeviceUsage(InputDevice device, string usage) => device.usageList.Remove(usage);

        /// <summary>
        /// Here the name is ignored and the JSON only stored; Unity merges the override into its
        /// layouts.
        /// </summary>
        public static void RegisterLayoutOverride(string json, string name = null) => layoutOverrides.Add(json);

        public static void RegisterBindingComposite<T>(string name = null) => composites[name ?? typeof(T).Name] = typeof(T);

        // Host: one input update; raises onAfterUpdate.
        public static void Update() => onAfterUpdate?.Invoke();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        public bool IsPressed() => ReadValue() >= 0.5f;
    }

    public class Vector2Control : InputControl<Vector2> { }

    public class StickControl : Vector2Control { }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public enum MouseButton { Left }

    public struct MouseState
    {
        public Vector2 position;
        public Vector2 delta;
        public ushort buttons;

        public MouseState WithButton(MouseButton button, bool state = true)
        {
            int bit = 1 << (int)button;
            buttons = (ushort)(state ? buttons | bit : buttons & ~bit);
            return this;
        }
    }

    public static class InputState
    {
        public static void Change<TValue>(InputControl<TValue> control, TValue value) where TValue : struct => control.WriteValue(value);

        public static void Change<TState>(InputDevice device, TState state) where TState : struct => device.WriteState(state);
    }
}

namespace UnityEngine.InputSystem.Users
{
    public class InputUser
    {
        private readonly List<InputDevice> devices = new List<InputDevice>();

        public IReadOnlyList<InputDevice> pairedDevices => devices;

        public static InputUser PerformPairingWithDevice(InputDevice device, InputUser user = null)
        {
            user ??= new InputUser();
            if (!user.devices.Contains(device)) user.devices.Add(device);
            return user;
        }
    }
}
