/*
 * Shows a modal prompt with either a Yes/No pair or a single OK button, then runs the caller's
 * callback for the choice. showAlertScreen waits one frame, then fills the shared AlertScreen
 * instance with text, callbacks and mode flags, and switches the global game state to an alert
 * state. While the screen is active, Update reads the release of confirm and cancel, either from
 * whatever device is active or through the UI cancel action. It also keeps the selection on a
 * button that is shown in the current mode. Button handlers play a sound and invoke the stored
 * callback at the end of the frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;
using System;
using InControl;
using System.Collections;

public class AlertScreen : UIScreenBase
{
  public TextMeshProUGUI promptLabel;

  public Button yesButton;
  public TextMeshProUGUI yesButtonLabel;

  public Button noButton;
  public TextMeshProUGUI noButtonLabel;

  public Button okButton;
  public TextMeshProUGUI okButtonLabel;

  public Transform footerSelectPrompt;
  public Transform footerBackPrompt;

  Action yesCallback;
  Action noCallback;

  /// <summary>
  /// True when the No prompt is null or empty, or noCallback is null. It decides which buttons
  /// show, which one is selected, and whether cancel means OK or No.
  /// </summary>
  bool singleButtonModeEnabled = false;
  bool isYesButtonSelectedByDefault = false;

  /// <summary>
  /// NonSerialized, so only the latest showAlertScreen call sets it. When true, Update takes input
  /// from whatever device is active instead of the UI cancel action.
  /// </summary>
  [NonSerialized]
  public bool IsConfirmableByAnyInputDevice = false;

  protected AlertScreen() : base(UIScreen.AlertScreen)
  {
  }

  protected override void setupLocalisation()
  {
    footerSelectPrompt.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility
      .getLocalisedString("General_Select")
      .Replace("{A}", StringUtility.getStringCodeForInputButton(InputControlType.Action1));
    footerBackPrompt.GetComponentInChildren<TextMeshProUGUI>().text = StringUtility
      .getLocalisedString("General_Back")
      .Replace("{B}", StringUtility.getStringCodeForInputButton(InputControlType.Action2));
  }

  /// <summary>
  /// Also activates the button it returns. The order is OK in single-button mode, then Yes if
  /// requested, otherwise No.
  /// </summary>
  protected override GameObject getInitiallySelectedGameObject()
  {
    if (singleButtonModeEnabled)
    {
      okButton.gameObject.SetActive(true);
      return okButton.gameObject;
    }

    if (isYesButtonSelectedByDefault)
    {
      yesButton.gameObject.SetActive(true);
      return yesButton.gameObject;
    }

    noButton.gameObject.SetActive(true);
    return noButton.gameObject;
  }

  public static void showAlertScreen(string prompt, string yesButtonPrompt, Action yesCallback, string noButtonPrompt = "", Action noCallback = null, bool isYesButtonSelectedByDefault = false, bool canBeConfirmedbyAnyPlayer = false)
  {
    LoadingController.instance.StartCoroutine(showAlertAfterOneFrameDelay(prompt, yesButtonPrompt, yesCallback, noButtonPrompt, noCallback, isYesButtonSelectedByDefault, canBeConfirmedbyAnyPlayer));
  }

  private static IEnumerator showAlertAfterOneFrameDelay(string prompt, string yesButtonPrompt, Action yesCallback, string noButtonPrompt = "", Action noCallback = null, bool isYesButtonSelectedByDefault = false, bool canBeConfirmedbyAnyPlayer = false)
  {
    // Wait 1 frame before showing the screen, since Action2 has likely just been pressed by the user
    // to get to this point, and they're still holding it (this frame)
    yield return new WaitForEndOfFrame();

    AlertScreen screen = UIScreenManager.getScreen<AlertScreen>(UIScreen.AlertScreen);
    // Relies on GameState ordering: states at or after LoadingStartLoadingToBackend pick
    // AlertBackend, and earlier ones pick AlertFrontend.
    bool isBackend = GlobalGameState.current >= GameState.LoadingStartLoadingToBackend;

    // Example: showAlertScreen("Quit?", "Yes", onYes) leaves noButtonPrompt as "", so only the OK
    // button shows, labelled "Yes", and both confirm and cancel end in onYes.
    screen.singleButtonModeEnabled = noButtonPrompt == string.Empty || noButtonPrompt == null || noCallback == null;
    screen.isYesButtonSelectedByDefault = isYesButtonSelectedByDefault;
    GlobalGameState.ChangeState(isBackend ? GameState.AlertBackend : GameState.AlertFrontend, false);

    screen.yesButton.gameObject.SetActive(!screen.singleButtonModeEnabled);
    screen.noButton.gameObject.SetActive(!screen.singleButtonModeEnabled);
    screen.okButton.gameObject.SetActive(screen.singleButtonModeEnabled);

    screen.promptLabel.text = prompt;
    screen.yesButtonLabel.text = screen.okButtonLabel.text = yesButtonPrompt;
    screen.yesCallback = yesCallback;

    screen.noButtonLabel.text = noButtonPrompt;
    screen.noCallback = noCallback;

    screen.IsConfirmableByAnyInputDevice = canBeConfirmedbyAnyPlayer;
  }

  public override void Awake()
  {
    base.Awake();
  }

  void Update()
  {
    if (UIScreenManager.activeScreen != screenType)
    {
      return;
    }

    if (IsConfirmableByAnyInputDevice || TrailsPlayerController.localHumanPlayerControllers.Count <= 0)
    {
      handleAnyConfirmingInputDevice();
    }
    else
    {
      handleControllingPlayerInput();
    }

    CheckAlertScreenButtonSelectionIsValid();
  }

  private void handleControllingPlayerInput()
  {
    if (!areScreenButtonsEnabled)
    {
      return;
    }

    // Only cancel is read here, on release rather than press; in single-button mode it still runs
    // yesCallback through OK.
    if (InputModuleActionAdapter.uiActions.menuCancel.WasReleased)
    {
      if (singleButtonModeEnabled)
      {
        OkButtonPressed();
      }
      else
      {
        NoButtonPressed();
      }
    }
  }

  private void handleAnyConfirmingInputDevice()
  {
    if (!areScreenButtonsEnabled)
    {
      return;
    }

    // A platform that swaps submit and cancel confirms with Action2 and cancels with Action1.
    // Confirm calls OkButtonPressed even when Yes/No are shown, so it always takes the yes path.
    var confirmButton = PlatformService.hardware.ShouldSwapSubmitAndCancelButtonsInUI ? InputManager.ActiveDevice.Action2 : InputManager.ActiveDevice.Action1;

    if (confirmButton.WasReleased)
    {
      OkButtonPressed();
    }

    var cancelButton = PlatformService.hardware.ShouldSwapSubmitAndCancelButtonsInUI ? InputManager.ActiveDevice.Action1 : InputManager.ActiveDevice.Action2;
    if (cancelButton.WasReleased)
    {
      if (singleButtonModeEnabled)
      {
        OkButtonPressed();
      }
      else
      {
        NoButtonPressed();
      }
    }
  }

  void CheckAlertScreenButtonSelectionIsValid()
  {
    EventSystem currentEventSystem = PersistentObjects.eventSystem;

    if (UIScreenManager.activeScreen == screenType)
    {
      if (currentEventSystem.enabled)
      {
        if (currentEventSystem.currentSelectedGameObject != null)
        {
          if (isUGUINavigationEnabled)
          {
            // A selected button that is hidden in this mode (Yes or No in single-button mode, OK
            // otherwise) is replaced by the default from getInitiallySelectedGameObject.
            if ((singleButtonModeEnabled && (currentEventSystem.currentSelectedGameObject == yesButton.gameObject || currentEventSystem.currentSelectedGameObject == noButton.gameObject)))
            {
              currentEventSystem.SetSelectedGameObject(null);
              currentEventSystem.SetSelectedGameObject(getInitiallySelectedGameObject());
            }
            else if (!singleButtonModeEnabled && currentEventSystem.currentSelectedGameObject == okButton.gameObject)
            {
              currentEventSystem.SetSelectedGameObject(null);
              currentEventSystem.SetSelectedGameObject(getInitiallySelectedGameObject());
            }
          }
        }
      }
    }
  }

  public void OkButtonPressed()
  {
    if (!areScreenButtonsEnabled)
    {
      return;
    }

    PlayButtonSFX(ButtonPressType.SubmitFired);

    // The callback runs at the end of the frame, through a coroutine on this screen.
    StartCoroutine(WaitAFrameThenDoYesCallback());
  }

  IEnumerator WaitAFrameThenDoYesCallback()
  {
    yield return new WaitForEndOfFrame();
    this.yesCallback();
  }

  public void YesButtonPressed()
  {
    if (!areScreenButtonsEnabled)
    {
      return;
    }

    PlayButtonSFX(ButtonPressType.SubmitFired);

    StartCoroutine(WaitAFrameThenDoYesCallback());
  }

  public void NoButtonPressed()
  {
    // A null noCallback forces single-button mode, so this guard means WaitAFrameThenDoNoCallback
    // is started here only when a noCallback is set.
    if (!areScreenButtonsEnabled || singleButtonModeEnabled)
    {
      return;
    }

    PlayButtonSFX(ButtonPressType.CancelFired);

    StartCoroutine(WaitAFrameThenDoNoCallback());
  }
  IEnumerator WaitAFrameThenDoNoCallback()
  {
    yield return new WaitForEndOfFrame();
    this.noCallback();
  }
}
