using System.Collections.Generic;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;
using Calnelia.Trails.Ai.Navigation;
#if DEVELOPMENT_BUILD || UNITY_EDITOR
using Debug = Calnelia.Trails.Util.Debug;
#endif

public class GeneralPaintPuckMemory
{
    public float timeOfLastGeneralAttack = 0f;
}

public class PaintPuckAIMemory
{
    public float timeOfLastAttack = 0f;
    public int numberOfTimesAttacked = 0;
}

[DescriptionAttribute("Perform puck firing behaviour.")]
[CategoryAttribute("✫ Trails")]
public class DoPaintPuckFiring : ActionTask<RaceCar>
{
    private RaceCarAIControls controls;
    private GeneralPaintPuckMemory memoryOfLastAttack;
    private Dictionary<RaceCar, PaintPuckAIMemory> perRacerPuckMemory;

    public string blackboardKeyControls = "controls";
    public string blackboardKeyLastPuckTime = "timeOfLastPaintPuck";
    public string blackboardKeyPuckMemory = "perRacerPuckMemory";

    protected override void OnExecute()
    {
        controls = blackboard.GetValue<RaceCarAIControls>(blackboardKeyControls);
        perRacerPuckMemory = blackboard.GetValue<Dictionary<RaceCar, PaintPuckAIMemory>>(blackboardKeyPuckMemory);
        memoryOfLastAttack = blackboard.GetValue<GeneralPaintPuckMemory>(blackboardKeyLastPuckTime);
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

        if (perRacerPuckMemory == null)
        {
            return;
        }

        if (memoryOfLastAttack == null)
        {
            return;
        }

        // Escape conditions
        if (!TrailsSettings.raceCarAI.isPaintAttackingEnabled
            || RaceController.instance.state.raceMode.isPaintAttackingDisabled
            || agent.ground.airbourne
            || agent.playerController.state.currentLapNum < 0
            || agent.progress.currentTotalDistance < TrailsSettings.raceCarAI.distanceToDriveAtStartOfRaceBeforePaintingIsEnabled
            || (Time.time-memoryOfLastAttack.timeOfLastGeneralAttack) < TrailsSettings.raceCarAI.intervalBetweenPossiblePuckAttempts)
        {
            controls.puckFiring = false;
            return;
        }

        // Final check - update control value with calculated behaviour
        var newValue = calculatePuckFiring();
        if (controls.puckFiring != newValue) controls.puckFiring = newValue;
    }

    private bool calculatePuckFiring()
    {
        // Need to be on a paintable surface
        if (agent.ground.groundSurfaceType != TrackSurfaceType.Paintable || agent.painting.isCurrentlyPainting)
            return false;

        // Scan the list of cars
        var cars = RaceCarService.Instance.raceCars;
        for (int i = 0; i < cars.Count; i++)
        {
            // Ignore itself and team mates
            var otherCar = cars[i];
            if (otherCar == agent || otherCar.playerController.state.teamIndex == agent.playerController.state.teamIndex) continue;

            if (otherCar.playerController.state.isHuman)
            {
                int numberOfTimesAttacked = 0;
                if (perRacerPuckMemory.ContainsKey(otherCar))
                {
                    numberOfTimesAttacked = perRacerPuckMemory[otherCar].numberOfTimesAttacked;
                }
                else
                {
                    perRacerPuckMemory.Add(otherCar, new  PaintPuckAIMemory());
                }

                float minImmunityTimeAfterAttack = TrailsSettings.raceCarAI.intervalBetweenPuckAttemptsOnTwiceOrMoreAttackedPlayer;
                if (numberOfTimesAttacked == 0) minImmunityTimeAfterAttack = TrailsSettings.raceCarAI.intervalBetweenPuckAttemptsOnUnAttackedPlayer;
                else if (numberOfTimesAttacked == 1) minImmunityTimeAfterAttack = TrailsSettings.raceCarAI.intervalBetweenPuckAttemptsOnOnceAttackedPlayer;

                if ((Time.time - perRacerPuckMemory[otherCar].timeOfLastAttack) < minImmunityTimeAfterAttack)
                {
                    continue;
                }
            }

            // Scan for an enemy within firing distance and ahead of nose by a threshold angle
            var distanceToCar = Vector3.Distance(agent.transform.position, otherCar.transform.position);
            if (distanceToCar < TrailsSettings.raceCarAI.maxPaintPuckDistance)
            {
                // Convert into local space
                var directionOfCar = agent.transform.InverseTransformPoint(otherCar.transform.position);

                // Check if ahead
                if (directionOfCar.z > 0f)
                {
                    var angleOfEffect = Mathf.Atan2(TrailsSettings.raceCarAI.assumedTargetAreaRadius, distanceToCar) * Mathf.Rad2Deg;
                    var angleBetweenCarNormalAndAhead = Vector3.Angle(new Vector3(directionOfCar.x, 0f, directionOfCar.z), new Vector3(0f, 0f, 1f));

                    // Work out angle between direct line and car, compare to threshold
                    if (angleBetweenCarNormalAndAhead <= angleOfEffect)
                    {
                        // Update memory of actions
                        memoryOfLastAttack.timeOfLastGeneralAttack = Time.time;
                        blackboard.SetValue(blackboardKeyLastPuckTime, memoryOfLastAttack);

                        if (otherCar.playerController.state.isHuman)
                        {
                            perRacerPuckMemory[otherCar].numberOfTimesAttacked++;
                            perRacerPuckMemory[otherCar].timeOfLastAttack = Time.time;
                            blackboard.SetValue(blackboardKeyPuckMemory, perRacerPuckMemory);
                        }
                        return true;
                    }
                }

            }
        }

        return false;
    }
}
