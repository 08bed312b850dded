/*
 * Builds the menu input actions for an InControl UI input module and hands them to it. OnEnable
 * creates a fresh action set in the static uiActions and binds controller buttons, sticks and the
 * d-pad to it. It then assigns that set's submit, cancel and move actions to
 * PersistentObjects.inputModule. OnDisable destroys the set, so code reading uiActions sees the
 * set made by the most recent OnEnable.
 */
using InControl;
using UnityEngine;

[RequireComponent(typeof (InControlInputModule))]
public class InputModuleActionAdapter : MonoBehaviour {

	/// <summary>
	/// Static, so it is shared by every instance and replaced each time any instance is enabled.
	/// </summary>
	public static InputModuleActions uiActions {
		get; private set;
	}

	public class InputModuleActions : PlayerActionSet {
		public PlayerAction menuSubmit;
		public PlayerAction menuCancel;

		public PlayerAction menuAltOption1;
		public PlayerAction menuAltOption2;

		public PlayerAction menuLeft;
		public PlayerAction menuRight;
		public PlayerAction menuUp;
		public PlayerAction menuDown;
		public PlayerTwoAxisAction menuMove;

		public PlayerAction menuBumperLeft;
		public PlayerAction menuBumperRight;

		public InputModuleActions() {
			menuSubmit = CreatePlayerAction("Submit");
			menuCancel = CreatePlayerAction("Cancel");

			menuAltOption1 = CreatePlayerAction("Modifier1");
			menuAltOption2 = CreatePlayerAction("Modifier2");

			menuLeft = CreatePlayerAction("Move Left");
			menuRight = CreatePlayerAction("Move Right");
			menuUp = CreatePlayerAction("Move Up");
			menuDown = CreatePlayerAction("Move Down");
			// Combines the four direction actions into one two-axis action in InControl's argument
			// order (negative X, positive X, negative Y, positive Y), so left and down read as
			// negative.
			menuMove = CreateTwoAxisPlayerAction(menuLeft, menuRight, menuDown, menuUp);

			menuBumperLeft = CreatePlayerAction("Bumper Left");
			menuBumperRight = CreatePlayerAction("Bumper Right");
		}
	}

	void OnEnable() {
		// Must run before the assignments below, which read the new set from uiActions.
		createActions();
		PersistentObjects.inputModule.SubmitAction = uiActions.menuSubmit;
		PersistentObjects.inputModule.CancelAction = uiActions.menuCancel;
		PersistentObjects.inputModule.MoveAction = uiActions.menuMove;
	}

	void OnDisable() {
		destroyActions();
	}

	void createActions() {
		uiActions = new InputModuleActions();

		// When the platform asks for swapped buttons, Submit goes on Action2 and Cancel on
		// Action1; otherwise it is the reverse. The Cancel check below reads the same flag, so the
		// two actions never share a face button.
		if(PlatformService.hardware.ShouldSwapSubmitAndCancelButtonsInUI) {
			uiActions.menuSubmit.AddDefaultBinding(InputControlType.Action2);
		} else {
			uiActions.menuSubmit.AddDefaultBinding(InputControlType.Action1);
		}
		uiActions.menuSubmit.AddDefaultBinding(InputControlType.Menu);
		uiActions.menuSubmit.AddDefaultBinding(InputControlType.Start);
		uiActions.menuSubmit.AddDefaultBinding(InputControlType.Options);
		uiActions.menuSubmit.AddDefaultBinding(InputControlType.Plus);

		if(PlatformService.hardware.ShouldSwapSubmitAndCancelButtonsInUI) {
			uiActions.menuCancel.AddDefaultBinding(InputControlType.Action1);
		} else {
			uiActions.menuCancel.AddDefaultBinding(InputControlType.Action2);
		}
		uiActions.menuCancel.AddDefaultBinding(InputControlType.Back);

		uiActions.menuAltOption1.AddDefaultBinding(InputControlType.Action3);
		uiActions.menuAltOption2.AddDefaultBinding(InputControlType.Action4);

		// Each direction answers to both the left stick and the d-pad, so either one drives
		// menuMove.
		uiActions.menuUp.AddDefaultBinding(InputControlType.LeftStickUp);
		uiActions.menuUp.AddDefaultBinding(InputControlType.DPadUp);

		uiActions.menuDown.AddDefaultBinding(InputControlType.LeftStickDown);
		uiActions.menuDown.AddDefaultBinding(InputControlType.DPadDown);

		uiActions.menuLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
		uiActions.menuLeft.AddDefaultBinding(InputControlType.DPadLeft);

		uiActions.menuRight.AddDefaultBinding(InputControlType.LeftStickRight);
		uiActions.menuRight.AddDefaultBinding(InputControlType.DPadRight);

		uiActions.menuBumperLeft.AddDefaultBinding(InputControlType.LeftBumper);
		uiActions.menuBumperRight.AddDefaultBinding(InputControlType.RightBumper);
	}

	void destroyActions() {
		uiActions.Destroy();
	}
}
