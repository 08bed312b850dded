/*
 * Places a floating tag over another car as seen from the followed car's chase camera, showing
 * that car's name, race position and character icon. reloadUI hides the tag and fills in the name,
 * team colour and icon for trackedRaceCar. updateUI then runs every frame. It refreshes the
 * position number only when it changes and projects the car into viewport space. It shows, fades
 * and positions the tag on the canvas only while the car is in front of the camera, close enough,
 * and inside the configured screen clamp ranges. With more than one local human player, the tag
 * stays transparent.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RaceCarWidget : ChaseCameraWidgetBase {
    // PUBLIC PROPERTIES
    [Header("Widgets")]
    public RectTransform raceCarInfoContainer;
    public Image playerNameBg;
    public Image positionTextBg;
    public TextMeshProUGUI playerNameText;
    public TextMeshProUGUI positionText;

    public Image characterIcon;

    [System.NonSerialized] public RaceCar trackedRaceCar;

    // PRIVATE PROPERTIES
    private RectTransform parentCanvasTransform;
    /// <summary>
    /// The last position written to the label. reloadUI sets it to uint.MaxValue so the first
    /// updateUI always writes the label.
    /// </summary>
    private uint trackedRaceCarRacePosition;
    private float timeOfLastUpdate;

    // MONOBEHAVIOUR METHODS
    private void Awake() {
        
    }

    // INHERITED METHODS
    public override void reloadUI(bool isHidden = false) {
        // Set some useful references
        parentCanvasTransform = ((RectTransform)transform).GetCanvas();

        // Hide
        canvasGroup.gameObject.SetActive(false);
        canvasGroup.alpha = 0f;

        trackedRaceCarRacePosition = uint.MaxValue;

        if (trackedRaceCar) {
            string displayName = trackedRaceCar.playerController.displayName;
            // Names of AI cars are treated as localisation keys. Human names, and cars under
            // forceAIOverride, are shown as given.
            if (!trackedRaceCar.playerController.state.isHuman && !trackedRaceCar.state.forceAIOverride) {
                displayName = StringUtility.getLocalisedString(displayName);
            }
            playerNameText.text = trackedRaceCar.playerController.addIconsToDisplayName(displayName);

            TrailsPlayerState playerState = trackedRaceCar.playerController.state;
            TeamSettings playerTeamSettings = RaceController.instance.getTeamSettingsForTeamIndex(playerState.teamIndex);
            playerNameBg.color = playerTeamSettings.uiColour;
            characterIcon.sprite = playerState.characterProfile.inGameIconIdle;
        }

        // Setup UI
        UIScreenBase.setupTextFontsUnderTransform(raceCarInfoContainer.transform);
    }

    public override void updateUI() {
        // Hidden when nothing is tracked, or in split-screen with several local human players.
        if (!trackedRaceCar || TrailsPlayerController.localHumanPlayerControllers.Count > 1) {
            canvasGroup.alpha = 0f;
            return;
        }

        // Get the race position of the tracked race car
        uint racePosition = trackedRaceCar.playerController.state.currentRacePosition;
        // After finishing, the final classification is shown instead of the live position.
        if (trackedRaceCar.playerController.state.hasFinishedRace) {
            racePosition = trackedRaceCar.playerController.state.finishRacePosition;
        }

        if (racePosition != trackedRaceCarRacePosition) {
            // Update UI labels
            positionText.text = (racePosition + 1).ToString();

            // Update object order in screen transform
            trackedRaceCarRacePosition = racePosition;
            // Sibling order follows race position, so tags of cars further back are drawn after,
            // and on top of, those ahead.
            transform.SetSiblingIndex((int)racePosition);
        }

        // Get the position of the race car in the world
        Vector3 worldRaceCarPosition = trackedRaceCar.transform.position;

        // Determine whether the race car is within the camera's screen bounds
        Camera camera = parentPanel.parentCameraUI.chaseCamera.chaseCameraWorld.worldCamera;
        float distanceFromCamera = Vector3.Distance(camera.transform.position, worldRaceCarPosition);
        Vector3 clampedPosition = camera.WorldToViewportPoint(worldRaceCarPosition);
        // In mirror mode the horizontal viewport coordinate is flipped, so 0.2 becomes 0.8.
        if (RaceController.instance.state.isMirrorModeEnabled) { clampedPosition.x = 1f - clampedPosition.x; }

        // A negative z means the car is behind the camera. The distance check and both viewport
        // clamp ranges must also pass.
        bool isOnScreen = clampedPosition.z >= 0 && distanceFromCamera <= TrailsSettings.chaseCameraUI.raceCarWidgetMaxDistance &&
                          TrailsSettings.chaseCameraUI.raceCarWidgetScreenClampX.contains(clampedPosition.x) &&
                          TrailsSettings.chaseCameraUI.raceCarWidgetScreenClampY.contains(clampedPosition.y);

        // Is the race car on-screen?
        if (isOnScreen) {
            // Show and move the UI elements to the correct position
            canvasGroup.gameObject.SetActive(true);

            // The tag fades toward full only inside the min-to-max distance band, or when it
            // belongs to the car one place ahead of the followed car and the setting to always
            // show that car is on.
            bool pointIsClose = distanceFromCamera >= TrailsSettings.chaseCameraUI.raceCarWidgetMinDistance &&
                                distanceFromCamera <= TrailsSettings.chaseCameraUI.raceCarWidgetMaxDistance;

            TrailsPlayerState playerState = parentPanel.parentCameraUI.chaseCamera.targetRaceCar.playerController.state;
            uint playerRacePosition = playerState.currentRacePosition;
            if (playerState.hasFinishedRace) {
                playerRacePosition = playerState.finishRacePosition;
            }

            bool isPreviousRacePosition = (TrailsSettings.chaseCameraUI.raceCarWidgetAlwaysShowNextPlayer && racePosition == playerRacePosition - 1);

            float targetAlpha = pointIsClose || isPreviousRacePosition ? 1f : 0f;
            // Eases toward the target at a rate of 4 per second, so a change of state fades over a
            // fraction of a second rather than popping.
            float alpha = Mathf.Lerp(canvasGroup.alpha, targetAlpha, Time.deltaTime * 4f);
            canvasGroup.alpha = alpha; // Make the object visible if it's within the range of the camera

            if (alpha > 0f) {
                // Update the position
                Vector3 pos = clampedPosition + TrailsSettings.chaseCameraUI.raceCarWidgetPositionOffset;
                // Maps viewport 0..1 to canvas units measured from the canvas centre. With a
                // 1920-wide canvas and pos.x 0.75, centerPosition.x is 960 and canvasPoint.x is
                // 960 * 0.5 = 480.
                Vector2 centerPosition = parentCanvasTransform.sizeDelta * 0.5f; // The middle of the parent canvas
                Vector2 canvasPoint = Vector3.zero;
                canvasPoint.x = centerPosition.x * (pos.x * 2 - 1);
                canvasPoint.y = centerPosition.y * (pos.y * 2 - 1);

                // Adds half the container's size on each axis to the projected point before it
                // becomes the anchored position.
                canvasPoint.x += raceCarInfoContainer.sizeDelta.x * 0.5f;
                canvasPoint.y += raceCarInfoContainer.sizeDelta.y * 0.5f;

                raceCarInfoContainer.anchoredPosition = canvasPoint;
            }
        } else {
            // Disable this text, since it's not on-screen
            canvasGroup.gameObject.SetActive(false);
            canvasGroup.alpha = 0f;
        }
    }

    public override void updateLapUI() {
        // Do nothing
    }
}
