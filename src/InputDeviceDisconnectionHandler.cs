/*
 * Tracks which local human players have lost their input device or signed-in profile, and lets
 * them reconnect. Once a second, in unscaled time so it also runs while paused, it rebuilds the
 * shared static list of disconnected players. It fires the disconnect event for new entries and
 * disables the UI event system while the list is non-empty. Every frame while players are
 * disconnected and the game is not loading or starting a race, it watches the active device for a
 * submit release to reassign it, or an Action3 release to quit. OnDeviceDetached clears a player's
 * device at once, and the list catches up on the next refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using InControl;
using UnityEngine.Events;

public class InputDeviceDisconnectionHandler : MonoBehaviour
{
    public static UnityEvent OnPlayerInputDeviceOrProfileWasDisconnected = new UnityEvent();
    public static UnityEvent OnPlayerInputDeviceAndProfileWasReconnected = new UnityEvent();

    /// <summary>
    /// Shared with the notification prompt. It is cleared and refilled in place on each refresh, so
    /// its contents can be up to a second old.
    /// </summary>
    public static List<TrailsPlayerController> disconnectedPlayerControllers = new List<TrailsPlayerController>();

    float timeOfLastRefresh;

    void OnEnable()
    {
        InputManager.OnDeviceDetached += OnDeviceDetached;
    }

    void OnDisable()
    {
        InputManager.OnDeviceDetached -= OnDeviceDetached;
    }

    void Update()
    {
        if(Time.unscaledTime - timeOfLastRefresh > 1.0f)
        {
            CheckForDisconnectedPlayerControllers();

            HandleEventSystem();

            timeOfLastRefresh = Time.unscaledTime;
        }

        if(disconnectedPlayerControllers.Count > 0)
        {
            // These are the same states in which the prompt is hidden, so no reconnect or quit
            // input is taken while it is invisible.
            if(GlobalGameState.IsInAnyLoadingState ||
               GlobalGameState.current == GameState.RacingPreRaceIntro ||
               GlobalGameState.current == GameState.RacingCountdown)
            {
                return;
            }

            CheckForReconnections();

            CheckForAnyPlayersInput();
        }
    }

    void CheckForDisconnectedPlayerControllers()
    {
        // Remember the PlayerControllers who's devices had been disconnected, for the purposes of knowing if we show the prompt or not
        var prevDisconnectedPlayerControllers = new List<TrailsPlayerController>(disconnectedPlayerControllers);

        var allLocalHumanPlayerControllers = TrailsPlayerController.localHumanPlayerControllers;

        var platformSignedInUserIds = new List<String>(PlatformService.playerInfo.GetAllSignedInProfilePlatformIds());

        // The shared list is rebuilt from scratch, which is why the copy above is taken first.
        disconnectedPlayerControllers.Clear();

        for(int i=0; i < allLocalHumanPlayerControllers.Count; i++)
        {
            TrailsPlayerController playerController = allLocalHumanPlayerControllers[i];

            // Guests never need a signed-in profile; everyone else must still appear among the
            // platform's signed-in ids.
            bool playerControllersProfileIsStillSignedIn = playerController.state.isGuest ||
                                                           platformSignedInUserIds.Contains(playerController.state.onlineUserId);

            if(playerController.input.inputDevice == null || playerControllersProfileIsStillSignedIn == false)
            {
                // Clearing the device means a player whose profile signed out must also reconnect
                // a controller before counting as connected again.
                playerController.input.inputDevice = null;
                disconnectedPlayerControllers.Add(playerController);
            }
        }

        for(int i = 0; i < disconnectedPlayerControllers.Count; i++)
        {
            // Fires once per newly disconnected player: previous [P1] and now [P1, P2] fires once,
            // for P2. A shrinking list fires nothing; reconnection is reported by
            // CheckForReconnections.
            if(prevDisconnectedPlayerControllers.Contains(disconnectedPlayerControllers[i]) == false)
            {
                // A new player controller's device was disconnected since last time this check was done!
                OnPlayerInputDeviceOrProfileWasDisconnected.Invoke();
            }
        }
    }

    void HandleEventSystem()
    {
        // Turning off the event system stops menus reacting to input while a player is
        // disconnected. It is re-enabled on the first refresh that finds the list empty.
        PersistentObjects.eventSystem.enabled = (disconnectedPlayerControllers.Count == 0);
    }

    void CheckForReconnections()
    {
        InputDevice listeningDevice = InputManager.ActiveDevice;

        // Platforms that swap submit and cancel use Action2 as submit, otherwise Action1.
        InputControl submitButton = (PlatformService.hardware.ShouldSwapSubmitAndCancelButtonsInUI)? listeningDevice.Action2 : listeningDevice.Action1;
        if(listeningDevice != null && submitButton.WasReleased)
        {
            // A device already owned by a player cannot be taken over; the back sound plays and
            // nothing changes.
            for(int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; i++)
            {
                TrailsPlayerController playerController = TrailsPlayerController.localHumanPlayerControllers[i];

                // Check if this device is already managed by any player - in which case it was released by another player
                if(playerController.input.inputDevice == listeningDevice)
                {
                    Debug.Log("This device (" + listeningDevice.Name + ") is already assigned to another player: "       +
                              playerController.gameObject.name);
                    Effect.PlayOneShot(TrailsSettings.ui.buttonBackEffect);
                    return;
                }
            }

            for(int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; i++)
            {
                TrailsPlayerController playerController = TrailsPlayerController.localHumanPlayerControllers[i];

                // The device goes to the first player without one whose lost profile the platform
                // says can be regained with it. That player stays in the disconnected list until
                // the next timed refresh.
                if(playerController.input.inputDevice == null &&
                    PlatformService.playerInfo.CanPlayerControllerRegainLostProfile(playerController,  listeningDevice))
                {
                    Debug.Log("Assigning new input device (" + listeningDevice.Name + ") to player: "       +
                                playerController.gameObject.name);

                    playerController.input.inputDevice = listeningDevice;

                    StartCoroutine(WaitForAction1ToReleaseThenAssignToUIControl(listeningDevice));

                    Effect.PlayOneShot(TrailsSettings.ui.buttonSelectedCardEffect);
                    OnPlayerInputDeviceAndProfileWasReconnected.Invoke();
                    return;
                }
            }

            // Reached when no player without a device could take this one.
            Debug.Log("Could not assign this input device (" + listeningDevice.Name + ") - wrong profile?");
            Effect.PlayOneShot(TrailsSettings.ui.buttonBackEffect);
        }
    }

    void CheckForAnyPlayersInput()
    {
        InputDevice listeningDevice = InputManager.ActiveDevice;

        // Check for all player quit buttons
        if(listeningDevice.Action3.WasReleased)
        {
            Effect.PlayOneShot(TrailsSettings.ui.buttonBackEffect);

			// Beyond the title screen, quitting goes through the unloading state to the title
			// screen; otherwise the title screen is entered directly.
			if((int)GlobalGameState.current > (int)GameState.TitleScreen)
			{

				GlobalGameState.ChangeState(GameState.LoadingStartUnloadingToTitleScreen, false);
			}
			else
			{
                GlobalGameState.ChangeState(GameState.TitleScreen, false);
			}
        }
    }

    /// <summary>
    /// Waits until the reconnecting button is no longer held, then hands UI control to the device
    /// of the player who owns the UI. This only happens once every local player has a device and
    /// every non-guest profile is signed in again.
    /// </summary>
    IEnumerator WaitForAction1ToReleaseThenAssignToUIControl(InputDevice deviceToAssign)
    {
        while(deviceToAssign.Action1.IsPressed)
        {
            yield return 0;
        }

        InputControl submitButton = (PlatformService.hardware.ShouldSwapSubmitAndCancelButtonsInUI)? deviceToAssign.Action2 : deviceToAssign.Action1;

        while(submitButton.WasReleased)
        {
            yield return 0;
        }

        // Check that all player input devices are assigned
        bool allPlayersHaveInputDevicesAssigned = true;
        for(int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; i++)
        {
            TrailsPlayerController playerController = TrailsPlayerController.localHumanPlayerControllers[i];

            if(playerController.input.inputDevice == null)
            {
                allPlayersHaveInputDevicesAssigned = false;
                break;
            }
        }

        // Check that all player profiles are re-assigned
        bool allPlayersHaveProfilesSignedIn = true;
        for(int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; i++)
        {
            TrailsPlayerController playerController = TrailsPlayerController.localHumanPlayerControllers[i];

            if(playerController.state.isGuest == true)
                continue;

            bool playerControllersProfileIsStillSignedIn = (Array.IndexOf(PlatformService.playerInfo.GetAllSignedInProfilePlatformIds(),
                                                                            playerController.state.onlineUserId) >= 0);

            if(playerControllersProfileIsStillSignedIn == false)
            {
                allPlayersHaveProfilesSignedIn = false;
                break;
            }
        }

        if(allPlayersHaveInputDevicesAssigned && allPlayersHaveProfilesSignedIn)
        {
            TrailsPlayerController playerController = TrailsPlayerController.GetPlayerControllerWithUIControl();
            // With no player holding UI control (a pause the disconnection made), every device keeps it
            InputModuleActionAdapter.uiActions.Device = playerController ? playerController.input.inputDevice : null;
        }
    }

    /// <summary>
    /// Only the first player holding the device is cleared; the disconnected list is updated on the
    /// next timed refresh.
    /// </summary>
    void OnDeviceDetached(InputDevice detachedDevice)
    {
        // When an InputDevice is disconnected, need to release it from the local player's control

        for(int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; i++)
        {
            TrailsPlayerController playerController = TrailsPlayerController.localHumanPlayerControllers[i];

            if(playerController.input.inputDevice == detachedDevice)
            {
                playerController.input.inputDevice = null;
                break;
            }
        }
    }
}
