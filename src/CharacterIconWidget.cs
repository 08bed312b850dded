/*
 * Shows the target race car's character idle icon, tints the foreground image with the car's UI
 * colour, and fires a shock animation trigger whenever that car staggers. reloadUI fills the
 * images and subscribes to the stagger event, and OnDisable unsubscribes from the current target
 * car.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterIconWidget : ChaseCameraWidgetBase {
    public Image characterIconShockBase;
    public Image characterIconBg;
    public Image characterIcon;
    public Image characterIconFg;
    public Image characterIconShockTop;
    public Animator animator;
    [ReadOnly] public int startShockHash;

    private void Awake() {
    }

    public override void reloadUI(bool isHidden = false) {
        if (this.parentPanel.targetRaceCar != null) {
            this.characterIcon.sprite = this.parentPanel.targetRaceCar.playerController.state.characterProfile.iconIdle;
            this.characterIconFg.color = this.parentPanel.targetRaceCar.state.uiColour;
        	this.parentPanel.targetRaceCar.stagger.onStagger.AddListener(OnPlayerDidStagger);
		}
    }

    private void OnDisable() {
    	if (this.parentPanel.targetRaceCar != null) {
    		this.parentPanel.targetRaceCar.stagger.onStagger.RemoveListener(OnPlayerDidStagger);
        }
    }

    public override void updateUI() {
    }

    public override void updateLapUI() {
    }

    private void OnPlayerDidStagger() {
		// startShockHash is used as an Animator parameter hash, so it must match a trigger
		// parameter in the animator's controller.
		this.animator.SetTrigger(this.startShockHash);
    }
}
