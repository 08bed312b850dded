// Stand-in for InControl's InControlInputModule: drives the EventSystem's selected object with submit, cancel and repeating moves from InControl input.
using UnityEngine;
using UnityEngine.EventSystems;

namespace InControl
{
    public class InControlInputModule : BaseInputModule
    {
        public float analogMoveThreshold = 0.5f;
        public float moveRepeatFirstDuration = 0.8f;
        public float moveRepeatDelayDuration = 0.1f;

        MoveDirection heldDirection = MoveDirection.None;
        float nextMoveTime;

        // Set by the game; when null the module reads Device (or the active device): Action1 submits, Action2 cancels, left stick and d-pad move.
        public PlayerAction SubmitAction { get; set; }
        public PlayerAction CancelAction { get; set; }
        public PlayerTwoAxisAction MoveAction { get; set; }
        public InputDevice Device { get; set; }

        InputDevice ReadDevice => Device ?? InputManager.ActiveDevice;
        bool SubmitWasPressed => SubmitAction != null ? SubmitAction.WasPressed : ReadDevice.Action1.WasPressed;
        bool CancelWasPressed => CancelAction != null ? CancelAction.WasPressed : ReadDevice.Action2.WasPressed;
        Vector2 MoveVector => MoveAction != null ? MoveAction.Vector
            : new Vector2(ReadDevice.GetControl(InputControlType.MoveX).Value, ReadDevice.GetControl(InputControlType.MoveY).Value);

        public override void ActivateModule()
        {
            var toSelect = eventSystem.currentSelectedGameObject ? eventSystem.currentSelectedGameObject : eventSystem.firstSelectedGameObject;
            eventSystem.SetSelectedGameObject(toSelect, GetBaseEventData());
        }

        public override void DeactivateModule() => heldDirection = MoveDirection.None;

        /// <summary>
        /// No pointer input is handled here, unlike InControl's module, which also forwards mouse
        /// events when its mouse input is allowed.
        /// </summary>
        public override void Process()
        {
            if (!eventSystem.sendNavigationEvents) return;
            SendMove();
            var selected = eventSystem.currentSelectedGameObject;
            if (SubmitWasPressed) ExecuteEvents.Execute(selected, GetBaseEventData(), ExecuteEvents.submitHandler);
            if (CancelWasPressed) ExecuteEvents.Execute(selected, GetBaseEventData(), ExecuteEvents.cancelHandler);
        }

        // A move goes out when a direction is first held, again after moveRepeatFirstDuration, then every moveRepeatDelayDuration (unscaled time).
        void SendMove()
        {
            var v = MoveVector;
            var dir = MoveDirection.None;
            if (Mathf.Abs(v.x) > analogMoveThreshold || Mathf.Abs(v.y) > analogMoveThreshold)
                dir = Mathf.Abs(v.x) >= Mathf.Abs(v.y) ? (v.x > 0f ? MoveDirection.Right : MoveDirection.Left) : (v.y > 0f ? MoveDirection.Up : MoveDirection.Down);
            float now = Time.unscaledTime;
            if (dir == MoveDirection.None) { heldDirection = dir; return; }
            if (dir != heldDirection) nextMoveTime = now + moveRepeatFirstDuration;
            else if (now + 1e-4f < nextMoveTime) return;
            else if ((nextMoveTime += moveRepeatDelayDuration) < now) nextMoveTime = now + moveRepeatDelayDuration;
            heldDirection = dir;
            var data = GetAxisEventData(v.x, v.y, 0f);
            data.moveDir = dir;
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.moveHandler);
        }
    }
}
