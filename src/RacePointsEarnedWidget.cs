/*
 * Lists the followed player's points combos in a stack of pooled containers, with a background
 * that fades in while any container is visible, and shows the current boost multiplier. reloadUI
 * tops the pool up to ten hidden containers and subscribes once to the player's combo-started
 * event. OnRacePointsEarned then hands each new combo to a free container, or else to the one
 * whose combo scored longest ago. updateUI drives every active container and refreshes the
 * background and multiplier. OnDestroy unsubscribes from the same state object that was
 * subscribed.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds one run of scoring for a single points type. It is passed by reference through the
/// combo-started event and held by the container that shows it.
/// </summary>
public class RacePointsCombo {
    // PUBLIC ENUMERATORS
    public enum ComboState { Accumulating, Banked, Cancelled }

    // PUBLIC PROPERTIES
    public ComboState state;
    public RacePointsType pointsType;
    public int numOfPoints;
    public float lastScoreTime;
    public float cancelTime;
}

public class RacePointsEarnedWidget : ChaseCameraWidgetBase {
    // PUBLIC PROPERTIES
    [Header("Widgets")]
    public RacePointsEarnedContainer racePointsEarnedContainerPrefab;
    public Transform racePointsEarnedStack;
    public Image bgImage;
    public Animator multiplierContainer;
    public TextMeshProUGUI multiplierLabel;

    // PRIVATE PROPERTIES
    private bool isListening;
    /// <summary>
    /// Kept so OnDestroy removes the listener from the state it was added to, even if the panel's
    /// target car has changed.
    /// </summary>
    private TrailsPlayerState listeningState;
    private List<RacePointsEarnedContainer> containers = new List<RacePointsEarnedContainer>();

    private Color colourWhiteTransparent = new Color(1f, 1f, 1f, 0f);

    // MONOBEHAVIOUR METHODS
    private void Awake() {
    }

    // CALLBACKS
    private void OnRacePointsEarned(RacePointsCombo combo) {
        // Is there space to show another points container in the stack?
        for (int i = 0; i < containers.Count; i++) {
            RacePointsEarnedContainer container = containers[i];
            // A container is free when it has never held a combo or its combo has left
            // Accumulating, even if it is still fading out or crossed out.
            if (container.combo == null || container.combo.state != RacePointsCombo.ComboState.Accumulating) {
                // Use this container
                container.combo = combo;
                container.gameObject.SetActive(true);
                container.updateLabel();
                return;
            }
        }

        // There's no space in the container stack, so find the oldest container and replace it
        RacePointsEarnedContainer oldestContainerFound = null;
        for (int i = 0; i < containers.Count; i++) {
            RacePointsEarnedContainer container = containers[i];
            // Reached only when every container holds an accumulating combo. The one with the
            // smallest lastScoreTime is taken over.
            if (!oldestContainerFound || container.combo.lastScoreTime < oldestContainerFound.combo.lastScoreTime) {
                oldestContainerFound = container;
            }
        }

        oldestContainerFound.combo = combo;
        oldestContainerFound.gameObject.SetActive(true);
        oldestContainerFound.updateLabel();
    }

    // INHERITED METHODS
    public override void reloadUI(bool isHidden = false) {
        // If a tournament event is being played, use the condensed lap counter UI
        bool useCondensedMidRaceUI = TournamentController.instance.isTournamentActive && TournamentController.instance.currentRaceEvent.useCondensedMidRaceUI;
        gameObject.SetActive(!useCondensedMidRaceUI);
        if (useCondensedMidRaceUI) { return; }

        // Setup UI
        InGameScreen screen = UIScreenManager.getScreen<InGameScreen>(UIScreen.InGameScreen);
        screen.setupTextFonts();

        // Starts at the current count, so repeated reloads only create the containers still
        // missing up to ten.
        for (int i = containers.Count; i < 10; i++) {
            RacePointsEarnedContainer container = Instantiate(racePointsEarnedContainerPrefab);
            container.transform.SetParent(racePointsEarnedStack, false);
            container.name = racePointsEarnedContainerPrefab.name;
            // Stored as teamColour so the container can restore it after a cancelled combo turned
            // the label red.
            container.teamColour = container.label.color = parentPanel.targetRaceCar.state.uiColour;
            containers.Add(container);

            UIScreenBase.setupTextFontsUnderTransform(container.transform);
            container.gameObject.SetActive(false);
        }

        // The flag keeps repeated reloads from adding the same listener twice.
        if (!isListening) {
            listeningState = parentPanel.targetRaceCar.playerController.state;
            listeningState.OnRacePointsComboStarted.AddListener(OnRacePointsEarned);
            isListening = true;
        }

        // Setup multiplier
        multiplierLabel.color = parentPanel.targetRaceCar.state.uiColour;
        multiplierContainer.SetBool(UIScreenManager.isVisibleHash, false);
        // Jumps the animator to the end of the hide animation (normalized time 1), so the
        // multiplier starts hidden without playing the transition.
        multiplierContainer.Play(UIScreenManager.animateOutHash, 0, 1f);

        // Update UI
        updateUI();
    }

    // MONOBEHAVIOUR METHODS
    private void OnDestroy() {
        // Unbind events (from the player's state, which outlives the race car)
        if (isListening) {
            listeningState.OnRacePointsComboStarted.RemoveListener(OnRacePointsEarned);
            isListening = false;
        }
    }

    public override void updateUI() {
        // Update containers
        int containersActive = 0;
        for (int i = 0; i < containers.Count; i++) {
            if (containers[i].gameObject.activeSelf) {
                containers[i].updateUI();
                containersActive++;
            }
        }

        // Update BG image alpha
        Color bgImageTarget = containersActive > 0 ? Color.white : colourWhiteTransparent;
        // Fades at a rate of 6 per second, toward white while any container is active and toward
        // transparent white otherwise.
        bgImage.color = Color.Lerp(bgImage.color, bgImageTarget, Time.deltaTime * 6f);

        // Update multiplier
        uint multiplierGivenToPlayer = (uint)Mathf.FloorToInt(parentPanel.targetRaceCar.playerController.scoring.currentMultiplier);
        // The multiplier is floored, so 2.7 shows as 2, and its container is visible only above 1.
        multiplierLabel.text = StringUtility.getLocalisedString("InGame_BoostLevelX").Replace("{BOOSTLEVEL}", multiplierGivenToPlayer.ToString());
        multiplierContainer.SetBool(UIScreenManager.isVisibleHash, multiplierGivenToPlayer > 1);
    }

    public override void updateLapUI() {
        // Do nothing
    }
}
