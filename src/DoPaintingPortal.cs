using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;
using Calnelia.Trails.Ai.Navigation;
#if DEVELOPMENT_BUILD || UNITY_EDITOR
using Debug = Calnelia.Trails.Util.Debug;
#endif

[DescriptionAttribute("Perform painting behaviour on portal based corridor.")]
[CategoryAttribute("✫ Trails")]
public class DoPaintingPortal : ActionTask<RaceCar>
{
    private CorridorPortal corridor;
    private RaceCarAIControls controls;
    public string blackboardKeyCorridor = "corridor";
    public string blackboardKeyControls = "controls";

    private CorridorPortalSegment lastRecordedCorridorSegment;

    protected override void OnExecute()
    {
        corridor = blackboard.GetValue<CorridorPortal>(blackboardKeyCorridor);
        controls = blackboard.GetValue<RaceCarAIControls>(blackboardKeyControls);
    }

    protected override void OnUpdate()
    {
        if (blackboard == null)
        {
            return;
        }

        if (controls == null)
        {
            return;
        }

        // Escape conditions
        if (!TrailsSettings.raceCarAI.isPaintingEnabled
            || RaceController.instance.state.raceMode.isPaintingDisabled
            || agent.ground.airbourne
            || agent.playerController.state.currentLapNum < 0
            || agent.progress.currentTotalDistance < TrailsSettings.raceCarAI.distanceToDriveAtStartOfRaceBeforePaintingIsEnabled
            || corridor.previousCorridor == null)
        {
            controls.painting = false;
            return;
        }

        // Final check - update control value with calculated behaviour
        var newValue = calculatePainting(controls.painting);
        if (controls.painting != newValue)
        {
            lastRecordedCorridorSegment = corridor.CurrentCorridor.Value;
            controls.painting = newValue;
        }
    }

    private bool calculatePainting(bool currentPainting)
    {
        // Get the data
        var currentCorridor = corridor.CurrentCorridor.Value;
        
        // Keep the current decision while still on the same portal
        if (currentCorridor.Portal == lastRecordedCorridorSegment.Portal)
        {
            // Attempt to reduce paint warning otherwise we end up with whipping quick changes
            return currentPainting;
        }

        // Need to be on a paintable surface
        if (agent.ground.groundSurfaceType != TrackSurfaceType.Paintable)
            return false;
        
        // If currently painting and about to abandon paint supply - give up painting immediately
        if (agent.painting.isCurrentlyPainting)
        {
            // Drain cans
            var expectedPeintDrained = TrailsSettings.raceCarPainting.paintDrainSpeed * Time.deltaTime;
            if (agent.painting.currentPaintRemaining - expectedPeintDrained <= 0f)
            {
                return false;
            }
            else
            {
                // Car too slow and something better to do
                if (agent.cachedData.speed < (TrailsSettings.raceCarMovement.npThrust * 0.2f))
                {
                    return false;
                }

                var paintableCorridor = corridor.NextCorridor.Value;
                var captureTeamIndex = paintableCorridor.checkCaptureTeamAtTarget();
                var currentCaptureTeamIndex = currentCorridor.checkCaptureTeamAtTarget();
                
                // Check if already captured
                if (currentCaptureTeamIndex == agent.playerController.state.teamIndex
                    && captureTeamIndex == agent.playerController.state.teamIndex)
                {
                    return false;
                }
            }
            return true;
        }
        else
        {
            // Check for currently painting and queued enough paint, so remaining painting
            if (currentPainting)
            {
                return false;
            }
            
            // Check for waiting to recharge with no paint in cans and enemy nearby
            if (agent.ground.groundEnemyPercent < agent.ground.groundTeamPercent && agent.ground.groundEnemyPercent + agent.ground.groundTeamPercent > 0.25f)
            {
                return false;
            }
        }

        return true;
    }
}
