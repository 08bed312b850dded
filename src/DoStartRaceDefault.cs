using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;
using Calnelia.Trails.Ai.Navigation;
#if DEVELOPMENT_BUILD || UNITY_EDITOR
using Debug = Calnelia.Trails.Util.Debug;
#endif

[DescriptionAttribute("Perform default race start behaviour.")]
[CategoryAttribute("✫ Trails")]
public class DoStartRaceDefault : ActionTask<RaceCar>
{
    [Header("Parameters")]
    public float postLightsDuration = 1f;

    private float mistakeStartBoost { get; set; }
    private RaceCarAIControls controls { get; set; }

    private bool countdownComplete
    {
        get
        {
            return RaceController.instance.isRaceCarMovementAllowed;
        }
    }

    public float calculateMistakeStartBoost()
    {
        // Derive parabola with two roots at timing thresholds
        var fullDuration = TrailsSettings.ui.preRaceCountdownDuration;
        var boostEarly = fullDuration - TrailsSettings.raceCarBoost.startGridBoostTiming.min * fullDuration;
        var boostLate = fullDuration - TrailsSettings.raceCarBoost.startGridBoostTiming.max * fullDuration;
        var durationOfBoost = boostLate - boostEarly;

        // Apply standard random seed
        return Random.Range(0f, 1f) * Random.Range(-1f, 1f) * durationOfBoost;
    }

    protected override void OnExecute()
    {
        // Find the race controller
        RaceController controller = RaceController.instance;
        if (controller == null)
        {
            EndAction(false);
            return;
        }

        if (countdownComplete)
        {
            EndAction(true);
            return;
        }

        // Calculate speed boost from mistaken timing
        mistakeStartBoost = calculateMistakeStartBoost();

        // Get blackboard for controls
        controls = blackboard.GetValue<RaceCarAIControls>("controls");

        // Reset the controls
        controls.Reset();
    }

    protected override void OnUpdate()
    {
        // Find the race controller
        RaceController controller = RaceController.instance;

        
        // Apply performance specification
        if (countdownComplete) 
        {
            EndAction(true);
            return;
        }
        

        // Hold the throttle for the middle of the start boost's window, off by the mistake
        var fullDuration = TrailsSettings.ui.preRaceCountdownDuration;
        var preferredHeldTime = fullDuration - 0.5f * (TrailsSettings.raceCarBoost.startGridBoostTiming.min + TrailsSettings.raceCarBoost.startGridBoostTiming.max) * fullDuration;
        if (GlobalGameState.current == GameState.RacingCountdown &&
            fullDuration - GlobalGameState.timeSinceLastStateChange <= preferredHeldTime + mistakeStartBoost)
        {
            controls.throttleInput = 1.0f;
        }
        else
        {
            controls.throttleInput = 0;
        }
    }

    protected override void OnStop()
    {
        if (controls != null)
        {
            controls.Reset();
        }
    }
}
