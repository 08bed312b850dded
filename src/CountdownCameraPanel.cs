/*
 * Runs the pre-race countdown. Labels are localised, and when the global state is RacingCountdown
 * the countdown container appears, all chase cameras are enabled and the animator plays the
 * countdown scaled to the configured duration. While enabled, the panel listens for state changes,
 * so the countdown also starts if the panel was enabled earlier. Its canvas is shown only during
 * the countdown. playCountdownSFX plays the effect for a given step index.
 */
using UnityEngine;
using TMPro;

public class CountdownCameraPanel : ChaseCameraPanelBase {
    public AnimationClip countdownAnimationClip;
    public EffectConfig[] countdownEffects;
    public Transform countdownContainer;
    public TextMeshProUGUI[] countdownLabels;
    public Canvas canvas;
    [ReadOnly] public int countdownSpeedHash;
    [ReadOnly] public int startCountdownHash;

    protected CountdownCameraPanel() : base(CameraPanelType.Countdown) {
    }

    protected override void setupLocalisation() {
        string[] countdownStrings = new string[] {
            "RaceCountdown_3",
            "RaceCountdown_2",
            "RaceCountdown_1",
            "RaceCountdown_GO"
        };

        // countdownLabels may have at most four entries, which match the four keys in order.
        for(int i = 0; i < this.countdownLabels.Length; ++i) {
            this.countdownLabels[i].text = StringUtility.getLocalisedString(countdownStrings[i]);
        }
    }

    public override void Awake() {
        this.countdownSpeedHash = Animator.StringToHash("CountdownSpeed");
        this.startCountdownHash = Animator.StringToHash("StartCountdown");
        base.Awake();
    }

    public override void OnEnable() {
        if(GlobalGameState.current == GameState.RacingCountdown) {
            this.StartCountdown();
        }
        else {
            this.countdownContainer.gameObject.SetActive(false);
        }

        GlobalGameState.OnStateChanged.AddListener(OnGlobalStateDidChange);
        base.OnEnable();
    }

    public override void OnDisable() {
        GlobalGameState.OnStateChanged.RemoveListener(OnGlobalStateDidChange);
        base.OnDisable();
    }

    private void OnGlobalStateDidChange() {
        this.canvas.enabled = GlobalGameState.current == GameState.RacingCountdown;

        if(GlobalGameState.current == GameState.RacingCountdown) {
            this.StartCountdown();
        }
    }

    private void StartCountdown() {
        this.countdownContainer.gameObject.SetActive(true);
        ChaseCamera.setAllCamerasEnabled(true);
        var animator = this.GetComponent<Animator>();
        // Playback speed stretches the clip to the configured duration; for example, a 4 s clip
        // and a 3 s duration give about 1.33, so the clip ends in 3 s.
        float speed = this.countdownAnimationClip.length / TrailsSettings.ui.preRaceCountdownDuration;
        animator.SetFloat(this.countdownSpeedHash, speed);
        animator.SetTrigger(this.startCountdownHash);

        // Runs the base enable steps again, which replays the animate-in, relocalises the labels,
        // reloads the widgets and restarts the panel's start time.
        base.OnEnable();
    }

    public void playCountdownSFX(int idx) {
        if(GlobalGameState.current != GameState.RacingCountdown) {
            return;
        }

        // Indices beyond the effect list are ignored, and nothing plays outside the countdown
        // state.
        if(idx < this.countdownEffects.Length) {
            Effect.PlayOneShot(countdownEffects[idx]);
        }
    }
}
