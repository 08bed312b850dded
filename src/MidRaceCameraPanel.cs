/*
 * Mid-race panel that, besides its serialized widgets, keeps one pooled RaceCarWidget for each car
 * other than the target car. On enable it subscribes to the target car's lap finishes and rebuilds
 * that pool from RaceCarService's car list. Each lap finish is forwarded to the widgets'
 * updateLapUI. Update refreshes the race car widgets and then the base widgets, both only in the
 * Racing state and at the shared uiUpdateRate.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

public class MidRaceCameraPanel : ChaseCameraPanelBase {
    public RaceCarWidget raceCarWidgetPrefab;

    private List<RaceCarWidget> raceCarWidgets;

    protected MidRaceCameraPanel() : base(CameraPanelType.MidRace) {
    }

    protected override void setupLocalisation() {
    }

    public override void Awake() {
        this.raceCarWidgets = new List<RaceCarWidget>();
        base.Awake();
    }

    public override void OnEnable() {
        base.OnEnable();
		this.targetRaceCar.playerController.state.OnLapFinished.AddListener(raceCarDidFinishLap);
        setupRaceCarWidgets();
    }

    public override void OnDisable() {
        base.OnDisable();
		this.targetRaceCar.playerController.state.OnLapFinished.RemoveListener(raceCarDidFinishLap);
    }

    public override void Update() {
        if (GlobalGameState.current != GameState.Racing) {
            return;
        }

        // Uses the same time check as base.Update, which runs afterwards and records the update
        // time, so both widget sets refresh on the same calls.
        if (Time.time - this.uiLastUpdateTime >= TrailsSettings.chaseCameraUI.uiUpdateRate) {
            for (int i = 0; i < this.raceCarWidgets.Count; ++i) {
                if (!this.raceCarWidgets[i].gameObject.activeSelf) {
                    continue;
                }

                this.raceCarWidgets[i].updateUI();
            }
        }

        base.Update();
    }

    private void raceCarDidFinishLap(RaceCar raceCar) {
        updateLapUI();
    }

    public void updateLapUI() {
        if (GlobalGameState.current != GameState.Racing) {
            return;
        }

        for (int i = 0; i < this.widgets.Length; ++i) {
            if (!this.widgets[i].gameObject.activeSelf) {
                continue;
            }

            this.widgets[i].updateLapUI();
        }
    }

    private void setupRaceCarWidgets() {
		int numAliveCars = RaceCarService.Instance.raceCars.Count;
        // Trims the pool to numAliveCars - 1 widgets, one per car except the target; with 4 cars
        // and 6 widgets, indices 5, 4 and 3 are destroyed.
        for(int j = this.raceCarWidgets.Count - 1; j >= numAliveCars - 1; --j) {
			RaceCarWidget raceCarWidget = this.raceCarWidgets[j];
			this.raceCarWidgets.RemoveAt(j);
			GameObject.Destroy(raceCarWidget.gameObject);
		}

		int widgetIndex = 0;
		for(int i = 0; i < numAliveCars; ++i) {
			var raceCar = RaceCarService.Instance.raceCars[i];
			// The car followed by this camera gets no widget.
			if(raceCar == this.parentCameraUI.chaseCamera.targetRaceCar) {
                continue;
            }
        
			RaceCarWidget raceCarWidget;
			// Pooled widgets are reused in order, and a new one is instantiated under this panel
			// only when the pool runs out.
			if(widgetIndex >= this.raceCarWidgets.Count) {
				GameObject raceCarWidgetObj = GameObject.Instantiate(this.raceCarWidgetPrefab.gameObject);
				raceCarWidgetObj.name = this.raceCarWidgetPrefab.gameObject.name;
				raceCarWidgetObj.transform.SetParent(this.transform, false);
				raceCarWidget = raceCarWidgetObj.GetComponent<RaceCarWidget>();
				raceCarWidget.parentPanel = this;
				this.raceCarWidgets.Add(raceCarWidget);	
			}
			else {
				raceCarWidget = this.raceCarWidgets[widgetIndex];
			}	
			widgetIndex++;
      
			// Widgets map to cars in RaceCarService order, skipping the target car.
			raceCarWidget.trackedRaceCar = raceCar;
			raceCarWidget.reloadUI();
		}   
    }
}
