/*
 * Chooses which chase camera panel is shown, based on the active UI screen, the global game state
 * and whether the target car has finished. OnLoaded finds the parent ChaseCamera and subscribes to
 * game state changes, controller assignment and lap finishes. It then shows the canvas and picks a
 * panel; OnUnload removes those listeners. Setting activePanel enables each panel whose type
 * matches and disables the rest.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

[DisallowMultipleComponent]
public class ChaseCameraUI : MonoBehaviour, ILoadingEvents {
    public Canvas canvas;
    public List<CameraPanelBase> panels;

    private CameraPanelType _activePanel = CameraPanelType.None;
    public CameraPanelType activePanel {
        get {
            return this._activePanel;
        }
        // Every assignment reapplies panel enabling, even when the value is unchanged.
        set {
            this._activePanel = value;
            this.activePanelDidChange();
        }
    }

    public ChaseCamera chaseCamera { get; private set; }
    
    private void Awake() {
        // The canvas stays hidden until OnLoaded has found the chase camera and wired the events.
        this.canvas.enabled = false;
    }

    public void OnLoaded() {
        GlobalGameState.OnStateChanged.AddListener(checkForPanelChange);
        this.chaseCamera = GetComponentInParent<ChaseCamera>();
        this.chaseCamera.targetRaceCar.player.onAssignController.AddListener(checkForPanelChange);
        this.chaseCamera.targetRaceCar.playerController.state.OnLapFinished.AddListener(raceCarDidFinishLap);

        UIScreenBase.setupTextFontsUnderTransform(this.transform);

        this.canvas.enabled = true;
        this.checkForPanelChange();
    }

    public void OnUnload() {
        GlobalGameState.OnStateChanged.RemoveListener(checkForPanelChange);
        if(this.chaseCamera && this.chaseCamera.targetRaceCar) {
            this.chaseCamera.targetRaceCar.player.onAssignController.RemoveListener(checkForPanelChange);
            this.chaseCamera.targetRaceCar.playerController.state.OnLapFinished.RemoveListener(raceCarDidFinishLap);
        }
    }

    private void raceCarDidFinishLap(RaceCar raceCar) {
        this.checkForPanelChange();
    }

    public void checkForPanelChange() {

        // Any screen other than the in-game screen shows no panel.
        if(UIScreenManager.activeScreen != UIScreen.InGameScreen) {
            this.activePanel = CameraPanelType.None;
            return;
        }

        switch(GlobalGameState.current) {
            case GameState.RacingPreRaceIntro:
            case GameState.RacingCountdown:
                this.activePanel = CameraPanelType.Countdown;
                break;
            case GameState.Racing:
                // During Racing, a car that has finished gets the waiting panel while the others
                // still race.
                if(!this.chaseCamera.targetRaceCar.playerController.state.hasFinishedRace) {
                    this.activePanel = CameraPanelType.MidRace;
                }
                else {
                    this.activePanel = CameraPanelType.WaitingForEndOfRace;
                }
                break;

            case GameState.RacingHumanPlayersFinished:
                this.activePanel = CameraPanelType.WaitingForEndOfRace;
                break;

            default:
                this.activePanel = CameraPanelType.None;
                break;
        }
    }

    private void activePanelDidChange() {
       // None matches only a panel tagged None, so setting None disables every panel with another
       // type.
       for(int i = 0; i < this.panels.Count; ++i) {
            this.panels[i].enabled = this.panels[i].cameraPanelType == this.activePanel;
       }
    }
}
