// Stand-in for InControl's player actions (PlayerActionSet, PlayerAction, one- and two-axis actions): bindings read from the set's device every frame.
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public abstract class PlayerActionSet
    {
        internal readonly List<PlayerAction> actions = new List<PlayerAction>();

        protected PlayerActionSet() { InputManager.AddActionSet(this); }

        // The device the set listens to; null: it follows InputManager.ActiveDevice.
        public InputDevice Device { get; set; }

        public PlayerAction CreatePlayerAction(string name)
        {
            var action = new PlayerAction(name);
            actions.Add(action);
            return action;
        }

        public PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negativeAction, PlayerAction positiveAction) =>
            new PlayerOneAxisAction(negativeAction, positiveAction);

        public PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction) =>
            new PlayerTwoAxisAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);

        public void Destroy()
        {
            InputManager.RemoveActionSet(this);
            foreach (var a in actions) a.Clear();
        }

        // Called by InputManager once a frame, after the devices took their new values.
        internal void Update()
        {
            var device = Device ?? InputManager.ActiveDevice;
            foreach (var a in actions) a.Update(device);
        }
    }

    public class PlayerAction
    {
        readonly List<InputControlType> bindings = new List<InputControlType>();
        float current, previous;

        internal PlayerAction(string name) { Name = name; }

        public string Name { get; }
        public float Value => current;
        public bool IsPressed => Mathf.Abs(current) > 0.5f;
        public bool WasPressed => IsPressed && Mathf.Abs(previous) <= 0.5f;
        public bool WasReleased => !IsPressed && Mathf.Abs(previous) > 0.5f;

        /// <summary>
        /// Only device controls can be bound here. InControl's AddDefaultBinding also has overloads
        /// for keyboard keys and mouse input, which have no equivalent in this stub.
        /// </summary>
        public void AddDefaultBinding(InputControlType control)
        {
            if (!bindings.Contains(control)) bindings.Add(control);
        }

        internal void Update(InputDevice device)
        {
            previous = current;
            current = 0f;
            if (device == null || !device.IsAttached) return;
            foreach (var b in bindings)
            {
                float v = device.GetControl(b).Value;
                if (Mathf.Abs(v) > Mathf.Abs(current)) current = v;
            }
        }

        internal void Clear() => current = previous = 0f;
    }

    public class PlayerOneAxisAction
    {
        readonly PlayerAction negative, positive;
        internal PlayerOneAxisAction(PlayerAction negativeAction, PlayerAction positiveAction) { negative = negativeAction; positive = positiveAction; }
        public float Value => Mathf.Clamp(Mathf.Abs(positive.Value) - Mathf.Abs(negative.Value), -1f, 1f);
        public static implicit operator float(PlayerOneAxisAction action) => action.Value;
    }

    public class PlayerTwoAxisAction
    {
        readonly PlayerOneAxisAction x, y;
        internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
        {
            x = new PlayerOneAxisAction(negativeX, positiveX);
            y = new PlayerOneAxisAction(negativeY, positiveY);
        }
        public float X => Value.x;
        public float Y => Value.y;
        public Vector2 Vector => Value;
        public Vector2 Value
        {
            get
            {
                var v = new Vector2(x.Value, y.Value);
                return v.magnitude > 1f ? v / v.magnitude : v;
            }
        }
    }
}
