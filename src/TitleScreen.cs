/*
 * Runs the title screen. On a start press it asks the platform service for a player controller for
 * the active input device and refreshes title data. It then moves to the main menu, or to a
 * two-player custom race setup in the demo flow. A static first-run flag makes the screen start
 * hidden and animate in after a configured intro delay, start the world camera's logo animation,
 * and ignore start presses until that delay has passed. The flag is cleared only after a player
 * finishes setup. A failed setup shows the start button again and a localised alert whose
 * dismissal re-enters the title state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using InControl;

public class TitleScreen : UIScreenBase
{
    public Button startButton;
    public Button startButtonWide;
    public Image progressIcon;
    public TextMeshProUGUI copyrightLabel;

    private static bool isFirstRun = true;

    protected TitleScreen() : base(UIScreen.TitleScreen) {}

    /// <summary>
    /// Every shown use of a start button goes through this property, so it controls which button
    /// gets text, focus and visibility.
    /// </summary>
    Button activeStartButton
    {
        get { return startButton; }
    }

    override protected void setupLocalisation() {
        string startText = "Title_Start";
        string aButtonHexCode = StringUtility.getStringCodeForInputButton(InputControlType.Action1);
        // The {A} token becomes the glyph code for the Action1 button, so the prompt shows the
        // controller's confirm button.
        string startTextLocalised = StringUtility.getLocalisedString(startText).Replace("{A}", aButtonHexCode);
        activeStartButton.GetComponentInChildren<TextMeshProUGUI>().text = startTextLocalised;
        copyrightLabel.text = StringUtility.getLocalisedString("CopyrightNotice");
    }

    override protected GameObject getInitiallySelectedGameObject() {
        return activeStartButton.gameObject;
    }

    public override void Awake() {
        base.Awake();
    }

    public override void OnEnable() {
        // The Unity engine calls Awake _before_ OnEnable
        // Therefore, we set the screen state to offscreen if it's the first run to hide before the animation starts
        // But we also need to check the screen state before the screen has been enabled
        // Therefore, we store isFirstRun as a static member variable
        if(isFirstRun) {
            // animationDisabled is true only while base.OnEnable runs, and it must be false again
            // before the coroutine calls animateIn.
            animationDisabled = true;
            base.OnEnable();
            animationDisabled = false;
            StartCoroutine(animateInAfterIntroDelay());
        }
        else {
            base.OnEnable();
        }
        
        // Forget the previously control player
        TrailsPlayerController.SetPlayerControllerWithUIControl(null);
        TrailsPlayerController.RemoveLocalHumanPlayerControllers();
        
        if(isFirstRun) {
            // Show a specific logo animation, exclusively visible on the title screen
            GameObject worldCameraObject = GameObject.Find("FrontendWorldCamera");
            Animator worldCameraAnimator = worldCameraObject.GetComponent<Animator>();
            worldCameraAnimator.SetBool("isAnimatingIn", true);

            // Move the camera to the dynamic objects scene
            SceneManager.MoveGameObjectToScene(worldCameraObject, LoadingController.dynamicObjectsScene);
        }
        
        // Progress icon
        progressIcon.enabled = false;
    }
    
    private IEnumerator animateInAfterIntroDelay() {
        // This is the same delay that StartButtonPressed uses to ignore early presses on the first
        // run.
        yield return new WaitForSeconds(TrailsSettings.ui.titleScreenFirstRunIntroDelay);
        animateIn();
    }
    
    public void reloadUI() {
        setupLocalisation();
        activeStartButton.gameObject.SetActive(true);
    }

    void playerSetupFailedErrorDismissed() {
        GlobalGameState.ChangeState(GameState.TitleScreen);
    }

    void GetPlayerControllerForDeviceFinished(PlayerSetupResult result, string message, TrailsPlayerController playerSetup) {
        progressIcon.enabled = false;

        // This relies on enum order: any result at or above Success counts as success. Setup
        // completes only after the title data update calls back.
        if(result >= PlayerSetupResult.Success) {
            PlatformService.titleData.UpdateTitleData(() => {
                playerCompletedSetup(playerSetup);
            });
        }
        else {
            // The start button comes back on failure so the player can try again.
            activeStartButton.gameObject.SetActive(true);
            playerFailedSetup(result);
        }
    }

    void playerCompletedSetup(TrailsPlayerController playerSuccessfullySetup)
    {
        Debug.Log("Player completed setup process: " + playerSuccessfullySetup.gameObject.name);

        // Because this is the only place the flag is cleared, a failed or abandoned setup keeps
        // first-run behaviour the next time the screen is enabled.
        isFirstRun = false;
        TrailsPlayerController.SetPlayerControllerWithUIControl(playerSuccessfullySetup);

        if(TrailsSettings.game.useDemoBuildFlow) {
            // set up 2 players
            CharacterSelectScreen.numOfExpectedLocalPlayers = 2;
            GlobalGameState.ChangeState(GameState.CustomRaceSetup);
        }
        else {
            GlobalGameState.ChangeState(GameState.MainMenu);
        }
    }

    void playerFailedSetup(PlayerSetupResult result)
    {
        Debug.LogError("Failed to setup player, Error:" + result.ToString());

        // A busy result is logged but shows no alert and keeps the local players.
        if(result != PlayerSetupResult.FailedBusy) { // We do not want to display anything if the listener is busy
            string message;

            // FailedSignIn, Failed and any unlisted result all show the same sign-in-required
            // message.
            switch (result)
            {
                case PlayerSetupResult.FailedSignIn:
                    message = StringUtility.getLocalisedString("Alert_SignedInProfileRequired");
                    break;

                case PlayerSetupResult.FailedPermission:
                    message = StringUtility.getLocalisedString("Alert_SignedInProfileWithPermissionsRequired");
                    break;

                case PlayerSetupResult.FailedTimeout:
                    message = StringUtility.getLocalisedString("Alert_ErrorSwitchingProfiles");
                    break;

                case PlayerSetupResult.FailedLoad:
                    message = StringUtility.getLocalisedString("Alert_SaveGameFailedToLoad");
                    break;

                case PlayerSetupResult.Failed:
                    message = StringUtility.getLocalisedString("Alert_SignedInProfileRequired");
                    break;

                default:
                    message = StringUtility.getLocalisedString("Alert_SignedInProfileRequired");
                    break;
            }

            string okText = StringUtility.getLocalisedString("General_Ok");

            AlertScreen.showAlertScreen(message,
                                        okText,
                                        playerSetupFailedErrorDismissed,
                                        string.Empty,
                                        null);

            // Players are removed only after the alert has been shown, for every failure except
            // busy.
            TrailsPlayerController.RemoveLocalHumanPlayerControllers();
        }
    }
    
    public void PlayLogoSFX() {
        Effect.PlayOneShot(TrailsSettings.ui.titleScreenLogoIntroSFX);
    }

    public void StartButtonPressed()
    {
        if(!areScreenButtonsEnabled) {
            return;
        }
        // For example, with a 3 second intro delay, a press 2 seconds after the screen became
        // active is ignored on the first run.
        if(isFirstRun && elapsedTimeSinceScreenBecameActive < TrailsSettings.ui.titleScreenFirstRunIntroDelay) {
            return;
        }

        PlayButtonSFX(ButtonPressType.SubmitFired);

        // Here the error is only logged; the start button stays visible and the progress icon
        // stays hidden.
        if(!PlatformService.isInitialized) {
            string message = "Cannot start game - PlatformService is not initialized.";
            message += " Please ensure Steam is running and try again.";
            Debug.LogError(message);

            return;
        }
        
        // The button is hidden before the request, so a second press can't send another one;
        // GetPlayerControllerForDeviceFinished undoes both changes.
        progressIcon.enabled = true;
        activeStartButton.gameObject.SetActive(false);

        PlatformService.playerInfo.GetPlayerControllerForDevice(InputManager.ActiveDevice, GetPlayerControllerForDeviceFinished);
    }
}
