// Stand-in for InControl's devices and controls (InputManager, InputDevice, InputControl), driven by the player and the tests.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
    public enum InputControlType
    {
        None, LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight, LeftStickButton,
        RightStickUp, RightStickDown, RightStickLeft, RightStickRight, RightStickButton,
        DPadUp, DPadDown, DPadLeft, DPadRight, LeftTrigger, RightTrigger, LeftBumper, RightBumper,
        Action1, Action2, Action3, Action4, Back, Start, Select, Menu, Options, Plus, Minus,
        LeftStickX, LeftStickY, RightStickX, RightStickY, DPadX, DPadY, MoveX, MoveY
    }

    public class InputControl
    {
        internal float pending, current, previous;
        public InputControl(InputControlType target) { Target = target; }
        public InputControlType Target { get; }
        public float Value => current;
        public bool State => IsPressed;
        public bool IsPressed => Mathf.Abs(current) > 0.5f;
        public bool WasPressed => Mathf.Abs(current) > 0.5f && Mathf.Abs(previous) <= 0.5f;
        public bool WasReleased => Mathf.Abs(current) <= 0.5f && Mathf.Abs(previous) > 0.5f;
        public static implicit operator bool(InputControl control) => control.IsPressed;
        public static implicit operator float(InputControl control) => control.Value;
    }

    public class InputDevice
    {
        public static readonly InputDevice Null = new InputDevice("None");
        readonly Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();
        internal ulong lastChangeFrame;

        public InputDevice(string name)
        {
            Name = name;
            // Every device gets a control for every InputControlType, so GetControl always finds
            // one. In InControl, a device has only the controls its profile defines, and
            // GetControl gives InputControl.Null for the others.
            foreach (InputControlType t in Enum.GetValues(typeof(InputControlType))) controls[t] = new InputControl(t);
        }

        public string Name { get; }
        public string Meta => Name;
        public bool IsAttached { get; internal set; }
        public float LastVibrationLeft { get; private set; }
        public float LastVibrationRight { get; private set; }
        public InputControl GetControl(InputControlType type) => controls[type];
        public InputControl this[InputControlType type] => controls[type];

        // The host drives a device: a value (1 pressed, 0 released) takes effect at the next frame.
        public void SetControl(InputControlType type, float value) => controls[type].pending = value;

        internal void Commit()
        {
            float Axis(InputControlType neg, InputControlType pos) => controls[pos].pending - controls[neg].pending;
            controls[InputControlType.LeftStickX].pending = Axis(InputControlType.LeftStickLeft, InputControlType.LeftStickRight);
            controls[InputControlType.LeftStickY].pending = Axis(InputControlType.LeftStickDown, InputControlType.LeftStickUp);
            controls[InputControlType.RightStickX].pending = Axis(InputControlType.RightStickLeft, InputControlType.RightStickRight);
            controls[InputControlType.RightStickY].pending = Axis(InputControlType.RightStickDown, InputControlType.RightStickUp);
            controls[InputControlType.DPadX].pending = Axis(InputControlType.DPadLeft, InputControlType.DPadRight);
            controls[InputControlType.DPadY].pending = Axis(InputControlType.DPadDown, InputControlType.DPadUp);
            controls[InputControlType.MoveX].pending = Mathf.Clamp(controls[InputControlType.LeftStickX].pending + controls[InputControlType.DPadX].pending, -1f, 1f);
            controls[InputControlType.MoveY].pending = Mathf.Clamp(controls[InputControlType.LeftStickY].pending + controls[InputControlType.DPadY].pending, -1f, 1f);
            bool changed = false;
            foreach (var c in controls.Values)
            {
                c.previous = c.current;
                c.current = c.pending;
                changed |= c.current != c.previous && c.current != 0f;
            }
            if (changed) lastChangeFrame = (ulong)Time.frameCount;
        }

        public InputControl Action1 => controls[InputControlType.Action1];
        public InputControl Action2 => controls[InputControlType.Action2];
        public InputControl Action3 => controls[InputControlType.Action3];
        public InputControl Action4 => controls[InputControlType.Action4];
        public InputControl DPadUp => controls[InputControlType.DPadUp];
        public InputControl DPadDown => controls[InputControlType.DPadDown];
        public InputControl DPadLeft => controls[InputControlType.DPadLeft];
        public InputControl DPadRight => controls[InputControlType.DPadRight];
        public InputControl LeftBumper => controls[InputControlType.LeftBumper];
        public InputControl RightBumper => controls[InputControlType.RightBumper];
        public InputControl LeftTrigger => controls[InputControlType.LeftTrigger];
        public InputControl RightTrigger => controls[InputControlType.RightTrigger];
        InputControl[] Commands => new[] { controls[InputControlType.Start], controls[InputControlType.Menu], controls[InputControlType.Options], controls[InputControlType.Plus], controls[InputControlType.Back], controls[InputControlType.Select] };
        public bool CommandIsPressed => Array.Exists(Commands, c => c.IsPressed);
        public bool CommandWasPressed => Array.Exists(Commands, c => c.WasPressed);
        public bool CommandWasReleased => Array.Exists(Commands, c => c.WasReleased);
        /// <summary>
        /// Vibration is only recorded in LastVibrationLeft and LastVibrationRight, and no motor is
        /// driven. InControl's devices pass it on to the controller hardware where it is supported.
        /// </summary>
        public void Vibrate(float leftMotor, float rightMotor) { LastVibrationLeft = leftMotor; LastVibrationRight = rightMotor; }
        public void Vibrate(float intensity) => Vibrate(intensity, intensity);
        public void StopVibration() => Vibrate(0f, 0f);
    }

    public static class InputManager
    {
        static readonly List<InputDevice> devices = new List<InputDevice>();
        static InputDevice active;
        static readonly List<PlayerActionSet> actionSets = new List<PlayerActionSet>();

        static InputManager() { Engine.frameStarted += Update; }

        public static event Action<InputDevice> OnDeviceAttached;
        public static event Action<InputDevice> OnDeviceDetached;
        public static event Action<InputDevice> OnActiveDeviceChanged;
        public static ReadOnlyCollection<InputDevice> Devices => devices.AsReadOnly();
        public static InputDevice ActiveDevice => active ?? (devices.Count > 0 ? devices[0] : InputDevice.Null);

        public static void AttachDevice(InputDevice device)
        {
            if (devices.Contains(device)) return;
            devices.Add(device);
            device.IsAttached = true;
            OnDeviceAttached?.Invoke(device);
        }

        public static void DetachDevice(InputDevice device)
        {
            if (!devices.Remove(device)) return;
            device.IsAttached = false;
            if (active == device) active = null;
            OnDeviceDetached?.Invoke(device);
        }

        internal static void AddActionSet(PlayerActionSet set) { if (!actionSets.Contains(set)) actionSets.Add(set); }
        internal static void RemoveActionSet(PlayerActionSet set) => actionSets.Remove(set);

        // Once a frame: new control values take effect, the device last used becomes the active one, then the live action sets read their devices.
        static void Update()
        {
            foreach (var d in devices.ToArray())
            {
                d.Commit();
                if (d.lastChangeFrame == (ulong)Time.frameCount && active != d)
                {
                    active = d;
                    OnActiveDeviceChanged?.Invoke(d);
                }
            }
            foreach (var set in actionSets.ToArray()) set.Update();
        }

        internal static void ResetState()
        {
            foreach (var d in devices.ToArray()) DetachDevice(d);
            active = null;
            actionSets.Clear();
            OnDeviceAttached = OnDeviceDetached = OnActiveDeviceChanged = null;
        }
    }
}
