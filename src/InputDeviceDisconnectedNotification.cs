/*
 * Shows a full-screen prompt while any local player's controller or profile is disconnected.
 * Refresh runs every frame and on the handler's disconnect and reconnect events. It compares the
 * handler's disconnected list with the previous result and only rebuilds the text and toggles the
 * canvas when that changes. The footer names the Action3 button that the handler treats as quit.
 */
using UnityEngine;
using TMPro;
using InControl;

public class InputDeviceDisconnectedNotification : MonoBehaviour
{
    public Canvas canvas;
	public TextMeshProUGUI disconnectionPrompt;
	public Transform footerBackPrompt;

    /// <summary>
    /// Result of the previous Refresh, used to detect the moment the prompt must appear or
    /// disappear.
    /// </summary>
    bool wasAnyPlayerDisconnectedLastFrame;

    [System.NonSerialized]
    public TrailsPlayerController targetPlayerController;

    public bool GetVisible()
    {
        return canvas.enabled;
    }

    void Awake()
    {
        canvas.enabled = false;
    }

    void OnEnable()
    {
        // The events are static and outlive this component, so the listeners are removed again in
        // OnDisable.
        InputDeviceDisconnectionHandler.OnPlayerInputDeviceOrProfileWasDisconnected.AddListener(Refresh);
        InputDeviceDisconnectionHandler.OnPlayerInputDeviceAndProfileWasReconnected.AddListener(Refresh);

        UIScreenBase.setupTextFontsUnderTransform(this.transform);

        setupLocalisation();

        Refresh();
    }

    void OnDisable()
    {
        InputDeviceDisconnectionHandler.OnPlayerInputDeviceOrProfileWasDisconnected.RemoveListener(Refresh);
        InputDeviceDisconnectionHandler.OnPlayerInputDeviceAndProfileWasReconnected.RemoveListener(Refresh);
    }

    /// <summary>
    /// Runs only from OnEnable, so the footer reflects the game state at the moment the
    /// notification was enabled.
    /// </summary>
    void setupLocalisation()
    {
        bool platformNeedsProfile = true;
        platformNeedsProfile = false;
        // all platforms now dont need profiel cos offline games dont need online profiles

        string footerPromptString;
        if( platformNeedsProfile == true)
        {
            footerPromptString = StringUtility.getLocalisedString("MainMenu_ChangeProfile", CalneliaSystemLanguage.Unknown);
            footerPromptString = footerPromptString.Replace("{X}", StringUtility.getStringCodeForInputButton(InputControlType.Action3));
        }
        else if((int)GlobalGameState.current > (int)GameState.TitleScreen)
		{
			// Past the title screen, Action3 quits to the title screen, so the quit label is shown
			// with the button icon in front.
			footerPromptString = StringUtility.getStringCodeForInputButton(InputControlType.Action3) + " " + StringUtility.getLocalisedString("MainMenu_Quit", CalneliaSystemLanguage.Unknown);
		}
		else
		{
            footerPromptString = StringUtility.getLocalisedString("General_Back", CalneliaSystemLanguage.Unknown);            
            // Before that, Action3 leads back to the title screen, and the {B} token in the
            // localised text is replaced with its icon.
            footerPromptString = footerPromptString.Replace("{B}", StringUtility.getStringCodeForInputButton(InputControlType.Action3));
        }
		footerBackPrompt.GetComponentInChildren<TextMeshProUGUI>().text = footerPromptString;
    }

    void Update()
    {
        // Check that the state of this notification is in sync with the input devices
        Refresh();
    }

    void Refresh()
    {
        // Loading, the pre-race intro and the countdown always hide the prompt and clear the
        // last-frame flag so the prompt can appear again afterwards.
        if(GlobalGameState.IsInAnyLoadingState ||
            GlobalGameState.current == GameState.RacingPreRaceIntro ||
            GlobalGameState.current == GameState.RacingCountdown)
        {
            canvas.enabled = false;
            wasAnyPlayerDisconnectedLastFrame = false;
            return;
        }

        bool shouldBeDisplayingNotification = (InputDeviceDisconnectionHandler.disconnectedPlayerControllers.Count > 0);
        if(shouldBeDisplayingNotification != wasAnyPlayerDisconnectedLastFrame)
        {
            if(shouldBeDisplayingNotification == true)
            {
                var playerInputButton = StringUtility.getStringCodeForInputButton(InputControlType.Action1);

                string localizedString = "UIScreen_ControllerDisconnectedNotification";
                localizedString = "UIScreen_ControllerDisconnectedNotification_NoProfile";

                // Only the first disconnected player is named, even when several are disconnected.
                string profileName = InputDeviceDisconnectionHandler.disconnectedPlayerControllers[0].displayName;
                disconnectionPrompt.text = StringUtility.getLocalisedString(localizedString, CalneliaSystemLanguage.Unknown)
                                                        .Replace("{PROFILENAME}", profileName)
                                                        .Replace("{A}", playerInputButton);
            }

            canvas.enabled = shouldBeDisplayingNotification;
        }
        wasAnyPlayerDisconnectedLastFrame = shouldBeDisplayingNotification;
    }
}
