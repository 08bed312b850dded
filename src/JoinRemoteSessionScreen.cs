/*
 * Runs the screen shown while accepting a remote game invite, where local players claim join slots
 * with their devices before the game connects to the network. On enable it returns to the title
 * screen unless an invite is pending. Otherwise it clears any connection and local player
 * controllers and sizes the slot arrays to the platform's local player limit. Input from the
 * active device fills or clears slots. createPlayerControllersForJoinedPlayers then requests
 * controllers one at a time, guarded by the static isPlayerJoinInProgress flag. Slot 0 belongs to
 * the invited user.
 */
using InControl;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class JoinRemoteSessionScreen : UIScreenBase {
    /// <summary>
    /// One container per player slot; index i matches slot i of joinedOnlineUserIds and
    /// joinedInputDevices, and refreshUI deactivates containers beyond the platform's local player
    /// limit.
    /// </summary>
    public JoinRemoteSessionJoinContainer[] joinContainers;
    public TextMeshProUGUI copyrightLabel;

    [System.NonSerialized]
    public string[] joinedOnlineUserIds;
    [System.NonSerialized]
    public InputDevice[] joinedInputDevices;

    /// <summary>
    /// Static, so it is shared by every instance and survives re-enabling; true while a controller
    /// request is outstanding, which blocks input and proceeding. After a timeout it stays set
    /// until errorDialogDismissed clears it.
    /// </summary>
    static bool isPlayerJoinInProgress;

    #region UI Screen Implementation
    protected JoinRemoteSessionScreen() : // This must match the name of the class
    base(UIScreen.JoinRemoteSessionScreen) { } // This must match the UIScreen type

    protected override void setupLocalisation() {
        for(int i = 0; i < joinContainers.Length; i++) {
            joinContainers[i].playerIndexLabel.text = StringUtility.getLocalisedString("MainMenu_PlayerIndex").Replace("{PLAYERINDEX}", ( i + 1 ).ToString());
        }
        copyrightLabel.text = StringUtility.getLocalisedString("CopyrightNotice");
    }

    protected override GameObject getInitiallySelectedGameObject() {
        return null;
    }

    public override void Awake() {
        base.Awake();
    }

    public override void OnEnable() {
        base.OnEnable();

        // With no pending invite, or no invite support, there is nothing to join, so all setup
        // below is skipped.
        if(!PlatformService.networking.IsReceivingRemoteGameInvitesSupported || PlatformService.networking.RemoteInviteState == RemoteInviteState.NoInvitePending) {
            GlobalGameState.ChangeState(GameState.TitleScreen);
            return;
        }

        PlatformService.networking.SetRemoteInviteState(RemoteInviteState.JoiningInvite);

        if(PlatformService.isInitialized && PhotonNetworkManager.instance && PhotonNetworkManager.instance.IsConnectedToService) {
            PlatformService.networking.DisconnectFromNetwork();
        }

        // Starting from an empty local roster means every controller that exists later was created
        // through this screen.
        TrailsPlayerController.SetPlayerControllerWithUIControl(null);
        TrailsPlayerController.RemoveLocalHumanPlayerControllers();

        int maxLocalPlayers = PlatformService.hardware.MaxNumOfLocalPlayers;
        joinedOnlineUserIds = new string[maxLocalPlayers];
        joinedInputDevices = new InputDevice[maxLocalPlayers];

        // Playing the state at normalized time 1 jumps each container to the end of its invisible
        // animation, so slots start hidden without animating out.
        int isInvisibleHash = Animator.StringToHash("isInvisible");
        for(int i = 0; i < joinContainers.Length; i++) {
            joinContainers[i].animator.Play(isInvisibleHash, 0, 1);
        }

        GameObject sceneWorldObject = GameObject.Find("FrontendWorldCamera");
        Animator worldAnimator = sceneWorldObject.GetComponent<Animator>();
        worldAnimator.SetBool("isAnimatingIn", true);
        SceneManager.MoveGameObjectToScene(sceneWorldObject, LoadingController.dynamicObjectsScene);

        refreshUI();
    }
    #endregion


    /// <summary>
    /// Rebuilds each slot's visibility, name and prompt from the slot arrays and the current
    /// controller list; called on enable, after each successful setup and after a player leaves.
    /// </summary>
    void refreshUI() {
        int localPlayerMaxCount = PlatformService.hardware.MaxNumOfLocalPlayers;

        for(int i = 0; i < joinContainers.Length; i++) {
            joinContainers[i].gameObject.SetActive(i < localPlayerMaxCount);
        }


        string currentPlayerNetworkName = PlatformService.networking.GetDisplayNameOfJoiningPlayer();
        // Slot 0 is always shown with the invited player's name, even before a device claims it.
        joinContainers[0].profileNameLabel.text = "<sprite=" + StringUtility.GetFontSpriteIndexForLocalPlayerIcon() + "> " + currentPlayerNetworkName;
        joinContainers[0].animator.SetBool(UIScreenManager.isVisibleHash, true);

        string targetOnlineUserId = PlatformService.networking.GetOnlineUserIdOfJoiningPlayer();
        // Keeps guests and other users, leaving out the invited user's own non-guest controller;
        // slots 1 onward take names from this list in order.
        List<TrailsPlayerController> reversedGuestOrderPlayers =
            TrailsPlayerController.localHumanPlayerControllers
                .Where(t => t.state.isGuest || t.state.onlineUserId != targetOnlineUserId)
                .ToList();

        for(int i = 1; i < localPlayerMaxCount; i++) {
            // For example, slot 2 is visible only if it is filled and at least two such
            // controllers exist.
            bool isTaken = !string.IsNullOrEmpty(joinedOnlineUserIds[i]) && ( i - 1 ) < reversedGuestOrderPlayers.Count;
            joinContainers[i].animator.SetBool(UIScreenManager.isVisibleHash, isTaken);
            if(isTaken) {
                joinContainers[i].profileNameLabel.text = reversedGuestOrderPlayers[i - 1].addIconsToDisplayName(reversedGuestOrderPlayers[i - 1].displayName);
            } else {
                joinContainers[i].profileNameLabel.text = string.Empty;
            }
        }

        // Bounded by both lengths because the container count and platform limit can differ; empty
        // slots prompt to join, filled slot 0 to start, other filled slots to leave.
        for(int i = 0; i < Mathf.Min(joinContainers.Length, joinedOnlineUserIds.Length); i++) {
            if(string.IsNullOrEmpty(joinedOnlineUserIds[i])) {
                joinContainers[i].joinLabel.text = StringUtility.getLocalisedString("CharacterSelect_JoinPrompt").Replace(
                    "{A}", StringUtility.getStringCodeForInputButton(InputControlType.Action1)
                );
            } else {
                if(i == 0) {
                    joinContainers[i].joinLabel.text = StringUtility.getLocalisedString("Title_Start").Replace(
                        "{A}", StringUtility.getStringCodeForInputButton(InputControlType.Action1)
                    );
                } else {
                    joinContainers[i].joinLabel.text = StringUtility.getLocalisedString("Lobby_LeaveGame").Replace(
                        "{B}", StringUtility.getStringCodeForInputButton(InputControlType.Action2)
                    );
                }
            }
        }
    }

    void Update() {
        if(UIScreenManager.activeScreen != screenType) {
            return;
        }
        handleJoiningPlayerInput();
    }


    IEnumerator proceedToNextScreen() {
        // A pending controller request means the roster is still changing, so proceeding is
        // refused.
        if(isPlayerJoinInProgress) {
            yield break;
        }

        yield return StartCoroutine(createPlayerControllersForJoinedPlayers());

        bool hasFoundControllingPlayer = false;
        for(int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; i++) {
            TrailsPlayerController localPlayerController = TrailsPlayerController.localHumanPlayerControllers[i];
            // The controller matching slot 0's ID is the invited user's; if none matches, nothing
            // further happens and the screen stays open.
            if(localPlayerController.state.onlineUserId.Equals(joinedOnlineUserIds[0])) {
                TrailsPlayerController.SetPlayerControllerWithUIControl(localPlayerController);
                hasFoundControllingPlayer = true;
                break;
            }
        }

        if(hasFoundControllingPlayer) {
            CharacterSelectScreen.numOfExpectedLocalPlayers = TrailsPlayerController.localHumanPlayerControllers.Count;
            GlobalGameState.ChangeState(GameState.ConnectingToNetworkGame);
        }
    }

    void errorDialogDismissed() {
        // Releases the lock left set by a timed-out wait, so later joins can run.
        isPlayerJoinInProgress = false;
        GlobalGameState.ChangeState(GameState.TitleScreen);
    }

    IEnumerator createPlayerControllersForJoinedPlayers() {
        float startTime = Time.unscaledTime;
        while(isPlayerJoinInProgress) {
            // If an earlier request has not finished within 15 unscaled seconds, an alert is shown
            // and this run stops without creating any controllers.
            if(Time.unscaledTime - startTime > 15) {
                Debug.LogError("A timeout occurred whilst waiting for player controllers to load");
                string alertMessage = StringUtility.getLocalisedString("Alert_SignedInProfileRequired");
                string alertButton = StringUtility.getLocalisedString("General_Ok");
                AlertScreen.showAlertScreen(alertMessage, alertButton, errorDialogDismissed);
                yield break;
            }
            yield return 0;
        }

        for(int i = 0; i < this.joinedOnlineUserIds.Length; i++) {
            if(string.IsNullOrEmpty(this.joinedOnlineUserIds[i])) {
                continue;
            }

            bool alreadyExists = false;
            for(int j = 0; j < TrailsPlayerController.localHumanPlayerControllers.Count; j++) {
                // Slots whose device already drives a controller are skipped, so each call only
                // requests controllers for new slots.
                if(TrailsPlayerController.localHumanPlayerControllers[j].input.inputDevice == this.joinedInputDevices[i]) {
                    alreadyExists = true;
                    break;
                }
            }
            if(alreadyExists) {
                continue;
            }

            // Set before the request; the callback clears it on success or failure, marking when
            // the next slot may proceed.
            isPlayerJoinInProgress = true;

            PlatformService.playerInfo.GetPlayerControllerForDevice(this.joinedInputDevices[i], delegate (PlayerSetupResult result, string message, TrailsPlayerController playerController) {
                if(result == PlayerSetupResult.Success) {
                    Debug.Log("Successfully setup player with userId " + playerController.state.onlineUserId + " for device " + playerController.input.inputDevice);

                    refreshUI();

                    // Random.Range with integer bounds excludes the upper bound, so the index is
                    // always a valid profile.
                    playerController.state.characterGUID = TrailsSettings.game.characterProfiles[UnityEngine.Random.Range(0, TrailsSettings.game.characterProfiles.Length)].GUID;

                } else {
                    Debug.LogWarning("Failed to setup player, Result:" + result.ToString() + "| Reason: " + message);
                    // A failed setup may still return a controller; destroying it keeps it out of
                    // the roster.
                    if(playerController != null) {
                        Destroy(playerController.gameObject);
                    }
                }
                isPlayerJoinInProgress = false;
            });

            // Requests run one at a time: this waits until the callback clears the flag.
            while(isPlayerJoinInProgress) {
                yield return 0;
            }
        }
    }

    void handleJoiningPlayerInput() {
        // No slot changes while buttons are disabled or a request is pending.
        if(!areScreenButtonsEnabled || isPlayerJoinInProgress) {
            return;
        }

        string onlineUserId = PlatformService.networking.GetOnlineUserIdOfJoiningPlayer();
        InputDevice activeDevice = InputManager.ActiveDevice;

        // This button removes a player; which physical button it is depends on the platform's swap
        // setting.
        InputControl submitButton = PlatformService.hardware.ShouldSwapSubmitAndCancelButtonsInUI ? activeDevice.Action1 : activeDevice.Action2;
        if(submitButton.WasReleased) {
            for(int i = 0; i < TrailsPlayerController.localHumanPlayerControllers.Count; i++) {
                TrailsPlayerController playerController = TrailsPlayerController.localHumanPlayerControllers[i];
                if(activeDevice == playerController.input.inputDevice) {
                    // The invited user's own non-guest controller is never removed, so only guests
                    // and other users can leave.
                    if(playerController.state.isGuest || playerController.state.onlineUserId != onlineUserId) {
                        Destroy(playerController.gameObject);
                        for(int j = 0; j < joinedInputDevices.Length; j++) {
                            if(activeDevice == joinedInputDevices[j]) {
                                joinedInputDevices[j] = null;
                                joinedOnlineUserIds[j] = null;
                            }
                            refreshUI();
                        }
                    }
                }
            }
        }

        // The other button proceeds when pressed on slot 0's device, and otherwise claims a slot.
        InputControl cancelButton = PlatformService.hardware.ShouldSwapSubmitAndCancelButtonsInUI ? activeDevice.Action2 : activeDevice.Action1;
        if(cancelButton.WasReleased) {
            if(activeDevice == joinedInputDevices[0]) {
                StartCoroutine(proceedToNextScreen());
                return;
            }

            // Prevent multiple inputs
            for(int i = 0; i < joinedInputDevices.Length; i++) {
                if(joinedInputDevices[i] == activeDevice) {
                    return;
                }
            }

            // Here the device's own user decides the slot: the invited user takes slot 0, anyone
            // else the first free later slot, and a device with no user or no free slot joins
            // nothing.
            if(PlatformService.hardware.CanOnlineUserIdsBeAssociatedWithInputDevices) {
                string assignedOnlineId = PlatformService.playerInfo.GetOnlineUserIdFromDevice(activeDevice);
                if(!string.IsNullOrEmpty(assignedOnlineId) && assignedOnlineId.Equals(onlineUserId)) {
                    joinedOnlineUserIds[0] = assignedOnlineId;
                    joinedInputDevices[0] = activeDevice;
                    StartCoroutine(createPlayerControllersForJoinedPlayers());
                } else if(!string.IsNullOrEmpty(assignedOnlineId) && !assignedOnlineId.Equals(onlineUserId)) {
                    for(int i = 1; i < joinedOnlineUserIds.Length; i++) {
                        if(string.IsNullOrEmpty(joinedOnlineUserIds[i])) {
                            joinedOnlineUserIds[i] = assignedOnlineId;
                            joinedInputDevices[i] = activeDevice;
                            StartCoroutine(createPlayerControllersForJoinedPlayers());
                            return;
                        }
                    }
                }
            } else {
                // The first slot with no device is taken; a later slot gets a guest name built
                // from the invited ID and slot number, so slot 2 fills GUESTNUM with 2.
                for(int i = 0; i < joinedInputDevices.Length; i++) {
                    if(joinedInputDevices[i] == null) {
                        joinedInputDevices[i] = activeDevice;
                        if(i == 0) {
                            joinedOnlineUserIds[i] = onlineUserId;
                        } else {
                            string otherPlayerName = StringUtility.getLocalisedString("GuestProfileName").Replace("{PROFILENAME}", onlineUserId).Replace("{GUESTNUM}", i.ToString());
                            joinedOnlineUserIds[i] = otherPlayerName;
                        }
                        StartCoroutine(createPlayerControllersForJoinedPlayers());
                        break;
                    }
                }
            }
        }
    }
}
